/*
 * Gives access to Google Drive through one shared HttpClient. Authorize signs in with an implicit
 * OAuth flow through the MAUI web authenticator, and the AccessToken setter puts a Bearer header
 * on that client. ListFiles and ReadFile therefore send no token until Authorize has succeeded.
 * ListFiles turns the Drive v3 listing JSON into GDFileItem records, and ReadFile downloads the
 * raw bytes. Neither throws on failure: they return an empty list or null.
 */
using System.Net;
using System.Net.Http.Headers;

namespace PelraNor.Services;

public class GoogleDriveService
{
    private const string GoogleAccountStore = "GoogleDriveAccountStore";
    private const string GoogleDriveScope = "https://www.googleapis.com/auth/drive";

    private HttpClient _httpClient;

    public Action? OnAuthenticated;
    public Action? OnCancelAuth;

    private string _accessToken;

    /// <summary>
    /// Setting the token also replaces the client's default Authorization header, so every later
    /// request sends "Bearer &lt;token&gt;".
    /// </summary>
    private string AccessToken
    {
        get => _accessToken;
        set
        {
            _accessToken = value;
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
        }
    }

    /// <summary>
    /// Set only by a successful Authorize and never reset.
    /// </summary>
    private bool _isAuthenticated = false;

    public GoogleDriveService()
    {
        _httpClient = new HttpClient()
        {
            MaxResponseContentBufferSize = 2147483600,
            Timeout = PelraNor.Data.Constants.Timeout,
        };
        // Turns off the Expect: 100-continue handshake for every request from this client.
        _httpClient.DefaultRequestHeaders.ExpectContinue = false;
    }

    /// <summary>
    /// Signs in through the web authenticator; the token then goes with every call and
    /// OnAuthenticated is raised. A cancelled sign-in raises OnCancelAuth.
    /// </summary>
    public async void Authorize()
    {
        // Any exception from the authenticator, not only a user cancel, lands in the catch.
        // OnAuthenticated fires only after the token has been stored.
        try
        {
            // response_type=token asks for the implicit flow, so the access token comes back
            // directly in the callback result.
            var result = await WebAuthenticator.Default.AuthenticateAsync(
                new Uri(PelraNor.Data.Constants.GoogleDriveUrl + "o/oauth2/auth?response_type=token&scope=" + Uri.EscapeDataString(GoogleDriveScope)),
                new Uri(PelraNor.Data.Constants.CloudCallbackUrl));
            AccessToken = result.AccessToken;
            _isAuthenticated = true;
        }
        catch
        {
            OnCancelAuth?.Invoke();
            return;
        }

        OnAuthenticated?.Invoke();
    }

    public bool IsAuthenticated()
    {
        return _isAuthenticated;
    }

    public async Task<List<GDFileItem>> ListFiles(string folderId = "")
    {
        Uri lstUri;
        // A null or empty folderId lists the children of the Drive root. Otherwise the id goes
        // unescaped into the q filter, so "abc" gives q='abc'+in+parents.
        if (string.IsNullOrEmpty(folderId))
            lstUri = new Uri(PelraNor.Data.Constants.GoogleDriveUrl + "drive/v3/files?q='root'+in+parents");
        else
            lstUri = new Uri(PelraNor.Data.Constants.GoogleDriveUrl + "drive/v3/files?q='" + folderId + "'+in+parents");

        var items = new List<GDFileItem>();

        try
        {
            HttpResponseMessage response = await _httpClient.GetAsync(lstUri);
            // Any status other than 200, or a body without a files array, leaves the list empty.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                string content = await response.Content.ReadAsStringAsync();
                var lstResp = Newtonsoft.Json.JsonConvert.DeserializeObject<GDListResponse>(content);
                if (lstResp?.Files != null)
                    items = lstResp.Files;
            }
        }
        catch (Exception ex)
        {
            return items;
        }

        return items;
    }

    public async Task<byte[]?> ReadFile(string fileId)
    {
        // alt=media asks Drive for the file content instead of its metadata.
        Uri fileUri = new Uri(PelraNor.Data.Constants.GoogleDriveUrl + "drive/v3/files/" + fileId + "?alt=media");

        try
        {
            HttpResponseMessage response = await _httpClient.GetAsync(fileUri);
            // Non-200 responses and exceptions both give null, so the caller can't tell them
            // apart.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return await response.Content.ReadAsByteArrayAsync();
            }
            return null;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public class GDFileItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string MimeType { get; set; }
        /// <summary>
        /// Drive marks folders with this MIME type. Any other type counts as a file.
        /// </summary>
        public bool IsFolder => MimeType == "application/vnd.google-apps.folder";
    }

    public class GDListResponse
    {
        /// <summary>
        /// Filled from the "files" array of the listing JSON, because Newtonsoft matches property
        /// names case-insensitively by default.
        /// </summary>
        public List<GDFileItem> Files { get; set; }
    }
}
