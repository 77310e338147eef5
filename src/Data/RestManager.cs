using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using PelraNor.Models;

namespace PelraNor.Data;

/// <summary>
/// The association back end at Constants.RestUrl: one method per call, each returning the raw
/// response for the caller to read. The signed-in user's token goes with every call.
/// </summary>
public class RestManager
{
    static readonly HttpClient _client = new HttpClient();

    public Task<HttpResponseMessage> Login(string email, string password)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "user/login", new { Email = email, Password = password }));
    }

    /// <summary>
    /// Synchronous: CommunityListHelpers reads the list inside a property getter.
    /// </summary>
    public HttpResponseMessage CommunityGetAllByUser(User user)
    {
        return _client.Send(Request(HttpMethod.Get, "community/byuser/" + user.Id));
    }

    public Task<HttpResponseMessage> GetAllCommunityFeatures(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "community/" + community.Id + "/features"));
    }

    public Task<HttpResponseMessage> CheckApplicationVersion(Tuple<int, string> versionAndEmail)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "app/version", versionAndEmail));
    }

    static HttpRequestMessage Request(HttpMethod method, string path, object body = null)
    {
        var request = new HttpRequestMessage(method, Constants.RestUrl + path);
        var token = PropertiesManager.GetValue<string>("Token");
        if (!string.IsNullOrEmpty(token))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        return request;
    }

    public Task<HttpResponseMessage> GetBoardVueInfo(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "board/" + community.Id + "/figures"));
    }

    /// <summary>
    /// A dashboard figure's detail rows: path is "figures/operating", "figures/reserve",
    /// "figures/ytd" or "figures/openar".
    /// </summary>
    public Task<HttpResponseMessage> GetBoardVueDetails(Community community, string path)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "board/" + community.Id + "/" + path));
    }

    public Task<HttpResponseMessage> GetAssociationDocuments(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "board/" + community.Id + "/association-documents"));
    }

    public Task<HttpResponseMessage> DownloadAssociationDocument(AssociationDocumentItem document)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "board/association-documents/" + document.Id));
    }

    /// <summary>
    /// The first 100 entries of a board documents folder whose names contain fileName.
    /// </summary>
    public Task<HttpResponseMessage> GetBoardDocuments(Community community, string folder, string fileName)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "board/" + community.Id + "/documents?folder=" + Uri.EscapeDataString(folder ?? "")
            + "&name=" + Uri.EscapeDataString(fileName ?? "")));
    }

    /// <summary>
    /// A further page: blockUrl is the NextBlockUrl the server sent with the page before.
    /// </summary>
    public Task<HttpResponseMessage> GetBoardDocumentsBlock(string blockUrl)
    {
        return _client.SendAsync(Request(HttpMethod.Get, blockUrl));
    }

    public Task<HttpResponseMessage> DownloadBoardDocument(Community community, string path)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "board/" + community.Id + "/documents/file?path=" + Uri.EscapeDataString(path)));
    }

    public Task<HttpResponseMessage> UploadBoardDocument(Community community, string folder, LocalFile file)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "board/" + community.Id + "/documents", new { Folder = folder, file.Name, file.Data }));
    }
}
