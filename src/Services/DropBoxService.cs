using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace PelraNor.Services;

/// <summary>
/// Dropbox over its HTTP API (v2): sign-in through the web authenticator, then the folder list
/// and the file download calls with the bearer token. The address comes from Constants.
/// </summary>
public class DropBoxService
{
    private readonly HttpClient _httpClient;

    public Action OnAuthenticated;

    public DropBoxService()
    {
        _httpClient = new HttpClient { Timeout = PelraNor.Data.Constants.Timeout };
    }

    /// <summary>
    /// Raises OnAuthenticated once a token is had; a cancelled or failed sign-in raises nothing.
    /// </summary>
    public async Task Authorize()
    {
        try
        {
            var result = await WebAuthenticator.Default.AuthenticateAsync(
                new Uri(PelraNor.Data.Constants.DropboxUrl + "oauth2/authorize?response_type=token"),
                new Uri(PelraNor.Data.Constants.CloudCallbackUrl));
            if (string.IsNullOrEmpty(result?.AccessToken)) return;

            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.AccessToken);
        }
        catch
        {
            return;
        }

        OnAuthenticated?.Invoke();
    }

    /// <summary>
    /// The entries of a folder ("" is the root), all pages of it; empty on any failure.
    /// </summary>
    public async Task<IEnumerable<DropboxItem>> ListFiles(string path)
    {
        var items = new List<DropboxItem>();
        try
        {
            var response = await Post("2/files/list_folder", new { path });
            while (response.StatusCode == HttpStatusCode.OK)
            {
                var page = JsonConvert.DeserializeObject<DropboxList>(await response.Content.ReadAsStringAsync());
                items.AddRange(page.Entries);
                if (!page.HasMore) break;
                response = await Post("2/files/list_folder/continue", new { cursor = page.Cursor });
            }
        }
        catch
        {
        }
        return items;
    }

    /// <summary>
    /// The file's bytes, or null when it cannot be read.
    /// </summary>
    public async Task<byte[]> ReadFile(string path)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Post, PelraNor.Data.Constants.DropboxUrl + "2/files/download");
            request.Headers.Add("Dropbox-API-Arg", JsonConvert.SerializeObject(new { path }));
            var response = await _httpClient.SendAsync(request);
            return response.StatusCode == HttpStatusCode.OK ? await response.Content.ReadAsByteArrayAsync() : null;
        }
        catch
        {
            return null;
        }
    }

    private Task<HttpResponseMessage> Post(string call, object body)
    {
        return _httpClient.PostAsync(PelraNor.Data.Constants.DropboxUrl + call,
            new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
    }

    public class DropboxItem
    {
        [JsonProperty(".tag")]
        public string Tag { get; set; }
        public string Name { get; set; }
        [JsonProperty("path_lower")]
        public string PathLower { get; set; }
        public bool IsFolder => Tag == "folder";
    }

    private class DropboxList
    {
        public List<DropboxItem> Entries { get; set; }
        public string Cursor { get; set; }
        [JsonProperty("has_more")]
        public bool HasMore { get; set; }
    }
}
