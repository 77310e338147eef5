/*
 * Builds every request through Request, which prefixes Constants.RestUrl, adds the session token
 * from PropertiesManager as a bearer header when one is stored, and serializes any body to JSON
 * with Newtonsoft. All instances share one static HttpClient. Methods only send and return the
 * response, leaving status checks and reading the body to callers. The token is read per request,
 * so calls made before a value is stored under "Token" go without Authorization.
 */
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
    /// <summary>
    /// One client serves every instance and call; each request carries its own headers, so nothing
    /// per-user is set on the client.
    /// </summary>
    static readonly HttpClient _client = new HttpClient();

    public Task<HttpResponseMessage> Login(string email, string password)
    {
        // Login also goes through Request, so a token already stored under "Token" is sent with
        // it.
        return _client.SendAsync(Request(HttpMethod.Post, "user/login", new { Email = email, Password = password }));
    }

    /// <summary>
    /// Synchronous: CommunityListHelpers reads the list inside a property getter.
    /// </summary>
    public HttpResponseMessage CommunityGetAllByUser(User user)
    {
        // Send blocks the calling thread until the response is in; on the UI thread the screen
        // waits with it.
        return _client.Send(Request(HttpMethod.Get, "community/byuser/" + user.Id));
    }

    public Task<HttpResponseMessage> GetAllCommunityFeatures(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "community/" + community.Id + "/features"));
    }

    public Task<HttpResponseMessage> CheckApplicationVersion(Tuple<int, string> versionAndEmail)
    {
        // Newtonsoft writes the tuple as {"Item1": version, "Item2": email}, so the server reads
        // those member names.
        return _client.SendAsync(Request(HttpMethod.Post, "app/version", versionAndEmail));
    }

    static HttpRequestMessage Request(HttpMethod method, string path, object body = null)
    {
        var request = new HttpRequestMessage(method, Constants.RestUrl + path);
        // Read on each call, so a token stored or replaced later takes effect on the next request;
        // a missing or empty one sends no header.
        var token = PropertiesManager.GetValue<string>("Token");
        if (!string.IsNullOrEmpty(token))
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // GET and DELETE calls pass no body and send no content; a body is serialized whole with
        // default settings, so null members go as null.
        if (body != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        return request;
    }

    public Task<HttpResponseMessage> GetResidentDirectoryProfile(Community community)
    {
        // The community's Id and its UserId fill the two path segments;
        // SaveResidentDirectoryProfile writes to the same address.
        return _client.SendAsync(Request(HttpMethod.Get, "directory/" + community.Id + "/profile/" + community.UserId));
    }

    public Task<HttpResponseMessage> FeeWaiver(FeeWaiver feeWaiver)
    {
        // This call and the three form posts below send the model whole as the JSON body; only the
        // path tells them apart.
        return _client.SendAsync(Request(HttpMethod.Post, "forms/feewaiver", feeWaiver));
    }

    public Task<HttpResponseMessage> EntryAccessRequest(EntryAccessRequest entryAccessRequest)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "forms/entryaccessrequest", entryAccessRequest));
    }

    public Task<HttpResponseMessage> ComplianceConcern(ComplianceConcern complianceConcern)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "forms/complianceconcern", complianceConcern));
    }

    public Task<HttpResponseMessage> MaintenanceRequest(MaintenanceRequest maintenanceRequest)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "forms/maintenancerequest", maintenanceRequest));
    }

    /// <summary>The user's compliance concerns, or maintenance requests, sent in the community.</summary>
    public Task<HttpResponseMessage> GetFormsHistory(Community community, bool isMaintenance)
    {
        // bool.ToString gives "True" or "False", and ToLower turns the query into maintenance=true
        // or maintenance=false.
        return _client.SendAsync(Request(HttpMethod.Get, "forms/history/" + community.Id + "?maintenance=" + isMaintenance.ToString().ToLower()));
    }

    public Task<HttpResponseMessage> GetContactInfo(Community community)
    {
        // Reading and writing share the forms/contactinfo path: GET with the community id here,
        // POST with the change model in ChangeofAddress.
        return _client.SendAsync(Request(HttpMethod.Get, "forms/contactinfo/" + community.Id));
    }

    public Task<HttpResponseMessage> ChangeofAddress(ChangeofAddress changeofAddress)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "forms/contactinfo", changeofAddress));
    }

    public Task<HttpResponseMessage> RemoveUserAccount(long userId)
    {
        // A DELETE with no body; the user id sits in the path.
        return _client.SendAsync(Request(HttpMethod.Delete, "user/" + userId));
    }

    public Task<HttpResponseMessage> ChangePassword(string currentPassword, string newPassword)
    {
        // The anonymous object serializes as {"CurrentPassword": ..., "NewPassword": ...}.
        return _client.SendAsync(Request(HttpMethod.Post, "user/changepassword", new { CurrentPassword = currentPassword, NewPassword = newPassword }));
    }

    public Task<HttpResponseMessage> SuggestFeature(FeatureSuggest suggest)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "feedback", suggest));
    }

    public Task<HttpResponseMessage> GetNotifications(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "community/" + community.Id + "/notifications"));
    }

    public Task<HttpResponseMessage> RemoveNotification(long notificationId)
    {
        return _client.SendAsync(Request(HttpMethod.Delete, "notifications/" + notificationId));
    }

    public Task<HttpResponseMessage> GetSharePointTaskStatusesListAsync(Tuple<string, string, string> communityOfficeList)
    {
        // Each tuple goes as Item1, Item2 and so on, so the order of the values, not their names,
        // decides what the server reads.
        return _client.SendAsync(Request(HttpMethod.Post, "sharepoint/tasks/statuses", communityOfficeList));
    }

    public Task<HttpResponseMessage> GetSharePointTaskListAsync(Tuple<string, string, string, string, string> communityOfficeListStatusName)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "sharepoint/tasks", communityOfficeListStatusName));
    }

    public Task<HttpResponseMessage> GetSharePointTaskListBlockAsync(Tuple<string, string, string> communityOfficeBlockUrl)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "sharepoint/tasks/block", communityOfficeBlockUrl));
    }

    public Task<HttpResponseMessage> GetSharePointUsersFromOfficeAsync(string office)
    {
        // ?? "" keeps EscapeDataString, which throws on null, from failing; a null office is sent
        // as office=.
        return _client.SendAsync(Request(HttpMethod.Get, "sharepoint/users?office=" + Uri.EscapeDataString(office ?? "")));
    }

    public Task<HttpResponseMessage> GetSharePointTermsAsync()
    {
        return _client.SendAsync(Request(HttpMethod.Get, "sharepoint/terms"));
    }

    /// <summary>
    /// Creates the task when its Id is 0, else updates it; the answer is the saved task.
    /// </summary>
    public Task<HttpResponseMessage> SaveSharePointTaskAsync(Tuple<string, string, LocalTask> communityOfficeTask)
    {
        // The LocalTask travels whole as Item3 of the tuple, after the two strings.
        return _client.SendAsync(Request(HttpMethod.Post, "sharepoint/tasks/save", communityOfficeTask));
    }

    public Task<HttpResponseMessage> GetSharePointTaskAttachmentAsync(int taskId, string guid)
    {
        // The guid is escaped, so any reserved characters stay inside one path segment; a null
        // guid is sent as an empty segment.
        return _client.SendAsync(Request(HttpMethod.Get, $"sharepoint/tasks/{taskId}/attachments/{Uri.EscapeDataString(guid ?? "")}"));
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
        // Every guest call posts the same GuestDataTransport; only the path selects the action.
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
        // passDownloadToken must not be null, since EscapeDataString throws on null and there is
        // no fallback here.
        return _client.SendAsync(Request(HttpMethod.Get, "abdi/" + community.Id + "/pass/" + Uri.EscapeDataString(passDownloadToken)));
    }

    public Task<HttpResponseMessage> GetCommunityResidentDirectory(Community community, int startRow)
    {
        // startRow is the paging offset; the search call below takes the same offset.
        return _client.SendAsync(Request(HttpMethod.Get, "directory/" + community.Id + "?startRow=" + startRow));
    }

    public Task<HttpResponseMessage> SearchInCommunityResidentDirectory(Community community, string search, int startRow)
    {
        // The term is escaped, so spaces or "&" cannot break the query; it must not be null.
        return _client.SendAsync(Request(HttpMethod.Get, "directory/" + community.Id + "/search?term=" + Uri.EscapeDataString(search) + "&startRow=" + startRow));
    }

    public Task<HttpResponseMessage> SaveResidentDirectoryProfile(Community community, ResidentDirectoryProfile profile)
    {
        // Writes with PUT to the address that GetResidentDirectoryProfile reads.
        return _client.SendAsync(Request(HttpMethod.Put, "directory/" + community.Id + "/profile/" + community.UserId, profile));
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
        // path is appended raw after the community id, e.g. "figures/ytd" gives
        // "board/{id}/figures/ytd".
        return _client.SendAsync(Request(HttpMethod.Get, "board/" + community.Id + "/" + path));
    }

    public Task<HttpResponseMessage> GetAssociationDocuments(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "board/" + community.Id + "/association-documents"));
    }

    public Task<HttpResponseMessage> DownloadAssociationDocument(AssociationDocumentItem document)
    {
        // Only the document's Id picks it; no community segment is sent.
        return _client.SendAsync(Request(HttpMethod.Get, "board/association-documents/" + document.Id));
    }

    /// <summary>
    /// The first 100 entries of a board documents folder whose names contain fileName.
    /// </summary>
    public Task<HttpResponseMessage> GetBoardDocuments(Community community, string folder, string fileName)
    {
        // Both query values are escaped and null ones sent empty; e.g. folder "Board Minutes" goes
        // as folder=Board%20Minutes.
        return _client.SendAsync(Request(HttpMethod.Get, "board/" + community.Id + "/documents?folder=" + Uri.EscapeDataString(folder ?? "")
            + "&name=" + Uri.EscapeDataString(fileName ?? "")));
    }

    /// <summary>
    /// A further page: blockUrl is the NextBlockUrl the server sent with the page before.
    /// </summary>
    public Task<HttpResponseMessage> GetBoardDocumentsBlock(string blockUrl)
    {
        // blockUrl is appended to Constants.RestUrl as it stands, so it has to be a path relative
        // to that base, not a full URL.
        return _client.SendAsync(Request(HttpMethod.Get, blockUrl));
    }

    public Task<HttpResponseMessage> DownloadBoardDocument(Community community, string path)
    {
        // The file path is escaped into the query and must not be null.
        return _client.SendAsync(Request(HttpMethod.Get, "board/" + community.Id + "/documents/file?path=" + Uri.EscapeDataString(path)));
    }

    public Task<HttpResponseMessage> UploadBoardDocument(Community community, string folder, LocalFile file)
    {
        // The file goes inside the JSON as Folder, Name and Data; if Data is a byte array,
        // Newtonsoft writes it as a base64 string.
        return _client.SendAsync(Request(HttpMethod.Post, "board/" + community.Id + "/documents", new { Folder = folder, file.Name, file.Data }));
    }

    public Task<HttpResponseMessage> GetMembershipCardName(string email, long residentKey)
    {
        // email must not be null, since EscapeDataString throws on null.
        return _client.SendAsync(Request(HttpMethod.Get, "membershipcard/" + residentKey + "?email=" + Uri.EscapeDataString(email)));
    }

    public Task<HttpResponseMessage> GetAppleWalletPass(Tuple<Community, string> communityAndCode)
    {
        // The tuple carries the whole Community as Item1 and the code as Item2; the Google pass
        // call below differs only in its path.
        return _client.SendAsync(Request(HttpMethod.Post, "membershipcard/applewallet", communityAndCode));
    }

    public Task<HttpResponseMessage> GetGPayWalletPass(Tuple<Community, string> communityAndCode)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "membershipcard/gpay", communityAndCode));
    }

    public Task<HttpResponseMessage> GetIdForeStatements(string residentKey)
    {
        // Here the residentKey is a string and goes into the path unescaped, unlike the long keys
        // of the calls below.
        return _client.SendAsync(Request(HttpMethod.Get, "estatements/" + residentKey));
    }

    public Task<HttpResponseMessage> GetOwnerContacts(long residentKey)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "ownercontacts/" + residentKey));
    }

    public Task<HttpResponseMessage> UpdateOwnerContact(string ownerContactXml)
    {
        // The XML string is serialized as a JSON string literal, quoted and with its inner quotes
        // escaped, not sent as raw XML.
        return _client.SendAsync(Request(HttpMethod.Post, "ownercontact", ownerContactXml));
    }

    public Task<HttpResponseMessage> CreateResidentNote(string ownerNoteXml)
    {
        // Same as UpdateOwnerContact: the note's XML travels as one JSON string.
        return _client.SendAsync(Request(HttpMethod.Post, "residentnote", ownerNoteXml));
    }

    public Task<HttpResponseMessage> SendEstatementsNotification(Services.UpdatedPreferences updatedPreferences)
    {
        return _client.SendAsync(Request(HttpMethod.Post, "estatements/notification", updatedPreferences));
    }

    public Task<HttpResponseMessage> GetBalanceAccounts(long residentKey)
    {
        // This and the resident calls below put the long residentKey straight into the path.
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

    public Task<HttpResponseMessage> GetResidentContactKey(long residentKey, string email)
    {
        // A null email is sent as an empty value instead of throwing.
        return _client.SendAsync(Request(HttpMethod.Get, "resident/" + residentKey + "/contactkey?email=" + Uri.EscapeDataString(email ?? "")));
    }

    public Task<HttpResponseMessage> GetCommunityContacts(Community community)
    {
        return _client.SendAsync(Request(HttpMethod.Get, "community/" + community.Id + "/contacts"));
    }

    public Task<HttpResponseMessage> SendEmailToManager(Community community, Models.Email email)
    {
        // The Email model is posted as JSON to the community's manager-email path.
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
        // fullPath is escaped into the query and must not be null.
        return _client.SendAsync(Request(HttpMethod.Get, "community/" + community.Id + "/propertydocuments/file?path=" + Uri.EscapeDataString(fullPath)));
    }
}
