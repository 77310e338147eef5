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

    public Task<HttpResponseMessage> GetMembershipCardName(string email, long residentKey)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "membershipcard/" + residentKey + "?email=" + Uri.EscapeDataString(email)));
    }

    public Task<HttpResponseMessage> GetAppleWalletPass(Tuple<Community, string> communityAndCode)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "membershipcard/applewallet", communityAndCode));
    }

    public Task<HttpResponseMessage> GetGPayWalletPass(Tuple<Community, string> communityAndCode)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "membershipcard/gpay", communityAndCode));
    }

    public Task<HttpResponseMessage> GetResidentDirectoryProfile(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "directory/" + community.Id + "/profile/" + community.UserId));
    }

    public Task<HttpResponseMessage> GetIdForeStatements(string residentKey)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "estatements/" + residentKey));
    }

    public Task<HttpResponseMessage> GetOwnerContacts(long residentKey)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "ownercontacts/" + residentKey));
    }

    public Task<HttpResponseMessage> UpdateOwnerContact(string ownerContactXml)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "ownercontact", ownerContactXml));
    }

    public Task<HttpResponseMessage> CreateResidentNote(string ownerNoteXml)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "residentnote", ownerNoteXml));
    }

    public Task<HttpResponseMessage> SendEstatementsNotification(Services.UpdatedPreferences updatedPreferences)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "estatements/notification", updatedPreferences));
    }

    public Task<HttpResponseMessage> GetBalanceAccounts(long residentKey)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "balance/" + residentKey));
    }

    public Task<HttpResponseMessage> GetFeesAndCharges(long residentKey)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "charges/" + residentKey));
    }

    public Task<HttpResponseMessage> GetOpenCompliance(long residentKey)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "compliance/" + residentKey));
    }

    public Task<HttpResponseMessage> GetArchitecturalRequests(long residentKey)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "architecturalrequests/" + residentKey));
    }

    public Task<HttpResponseMessage> ArchitecturalSubmission(ArchitecturalSubmission submission)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "architecturalrequests", submission));
    }

    public Task<HttpResponseMessage> GetInvoices(long residentKey)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "invoices/" + residentKey));
    }
}
