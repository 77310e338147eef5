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

    public Task<HttpResponseMessage> GetResidentContactKey(long residentKey, string email)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "resident/" + residentKey + "/contactkey?email=" + Uri.EscapeDataString(email ?? "")));
    }

    public Task<HttpResponseMessage> GetCommunityContacts(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "community/" + community.Id + "/contacts"));
    }

    public Task<HttpResponseMessage> SendEmailToManager(Community community, Models.Email email)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "community/" + community.Id + "/manageremail", email));
    }

    public Task<HttpResponseMessage> GetCommunityFaq(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "community/" + community.Id + "/faq"));
    }

    public Task<HttpResponseMessage> GetPropertyDocuments(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "community/" + community.Id + "/propertydocuments"));
    }

    public Task<HttpResponseMessage> DownloadPropertyDocument(Community community, string fullPath)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "community/" + community.Id + "/propertydocuments/file?path=" + Uri.EscapeDataString(fullPath)));
    }
}
