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

    public Task<HttpResponseMessage> GetResidentDirectoryProfile(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "directory/" + community.Id + "/profile/" + community.UserId));
    }

    public Task<HttpResponseMessage> GetDwellingAuthString(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "dwelling/" + community.Id + "/auth"));
    }

    public Task<HttpResponseMessage> GetDwellingCommunityData(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "dwelling/" + community.Id + "/data"));
    }

    public Task<HttpResponseMessage> GetDwGuestsInCommunity(GuestDataTransport transport)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "dwelling/guests", transport));
    }

    public Task<HttpResponseMessage> GetDwEpassForGuest(GuestDataTransport transport)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "dwelling/epass", transport));
    }

    public Task<HttpResponseMessage> GetDwPassTypes(GuestDataTransport transport)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "dwelling/passtypes", transport));
    }

    /// <summary>Adds the guest, or changes it when GuestId is set.</summary>
    public Task<HttpResponseMessage> PostDwGuest(GuestDataTransport transport)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "dwelling/guest", transport));
    }

    public Task<HttpResponseMessage> RevokeDwGuest(GuestDataTransport transport)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "dwelling/guest/revoke", transport));
    }

    public Task<HttpResponseMessage> GetABDiPassImage(Community community, string passDownloadToken)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "abdi/" + community.Id + "/pass/" + Uri.EscapeDataString(passDownloadToken)));
    }

    public Task<HttpResponseMessage> GetCommunityResidentDirectory(Community community, int startRow)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "directory/" + community.Id + "?startRow=" + startRow));
    }

    public Task<HttpResponseMessage> SearchInCommunityResidentDirectory(Community community, string search, int startRow)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "directory/" + community.Id + "/search?term=" + Uri.EscapeDataString(search) + "&startRow=" + startRow));
    }

    public Task<HttpResponseMessage> SaveResidentDirectoryProfile(Community community, ResidentDirectoryProfile profile)
    {
        return _client.SendAsync(Request(HttpMethod.Put, "directory/" + community.Id + "/profile/" + community.UserId, profile));
    }
}
