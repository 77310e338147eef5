/*
 * Checks the association tiles, several of which show web content. WebAddress takes the single
 * "web: " line from the rendered screen, and Get fetches that address, so each test can check what
 * the server's page returns, including the refusal of altered signed links. Other tests assert on
 * phone.Opened for dial, mail and file launches, and on view model flags read through
 * phone.Invoke. Server records changed for a test are put back in finally under Data.Lock.
 */
using System.Net;
using PelraNor.Device;
using PelraNor.ViewModels;
using Xunit;
using static PelraNor.Tests.AppFixture;

namespace PelraNor.Tests;

/// <summary>
/// The association pages: elections, contacts and links (with the mail to the manager), tickets
/// and fitness, eTrack 3.0, room schedule, property documents and FAQ.
/// </summary>
[Collection("app")]
public class AssociationPagesTests
{
    /// <summary>
    /// One HttpClient is shared by all tests in the class instead of being created for each
    /// request.
    /// </summary>
    static readonly HttpClient Http = new HttpClient();
    readonly AppFixture _app;

    public AssociationPagesTests(AppFixture app)
    {
        _app = app;
    }


    /// <summary>
    /// Single throws if the screen has no "web: " line or more than one, so a page with zero or two
    /// web views fails here.
    /// </summary>
    string WebAddress => _app.Screen.Split('\n').Select(line => line.Trim()).Single(line => line.StartsWith("web: "))["web: ".Length..];

    /// <summary>
    /// Blocks on Result because the tests are synchronous. GetAsync does not throw on error
    /// statuses, so a 403 comes back as a status for the test to assert on.
    /// </summary>
    static (HttpStatusCode, string) Get(string url)
    {
        var response = Http.GetAsync(url).Result;
        return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void Elections_LoadsTheCommunitysElectionsPage()
    {
        _app.Open("Elections");

        Assert.Equal("== ElectionsPage ==", _app.PageTitle);
        var (status, page) = Get(WebAddress);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("Active elections of Willow Creek HOA", page);
        Assert.Contains("Board of Directors 2027", page);
    }

    [Fact]
    public void ContactsAndLinks_Grouped_PhoneDials_EmailMails_LinkOpensInTheBrowser()
    {
        var phone = _app.Open("Contacts & Links");

        var screen = _app.Screen;
        Assert.Equal("== AssociationInfoPage ==", _app.PageTitle);
        // Smaller IndexOf means earlier on screen, so these comparisons check that each contact is
        // listed under its group heading: Management, then its phone number, then Amenities, then
        // the pool address.
        Assert.True(screen.IndexOf("Management") < screen.IndexOf("(512) 555-0100"));
        Assert.True(screen.IndexOf("(512) 555-0100") < screen.IndexOf("Amenities"));
        Assert.True(screen.IndexOf("Amenities") < screen.IndexOf("pool@willowcreek.example"));

        phone.Tap("555-0100");
        // The dial address keeps only the digits of (512) 555-0100.
        Assert.Contains("tel:5125550100", phone.Opened);
        phone.Tap("pool@willowcreek.example");
        Assert.Contains("mailto:pool@willowcreek.example", phone.Opened);

        phone.Tap("pool-rules");
        Assert.Equal("== BrowserPage ==", _app.PageTitle);
        Assert.Equal("https://willowcreek.example/pool-rules", WebAddress);
        // IsBusy is read from the browser view model: it is true right after the page opens and
        // false once phone.Web reports that address.
        bool Busy() => phone.Invoke(() => ((BrowserViewModel)phone.CurrentPage.BindingContext).IsBusy);
        Assert.True(Busy());
        phone.Web("https://willowcreek.example/pool-rules");
        Assert.False(Busy());

        phone.Tap("Back");
        Assert.Equal("== AssociationInfoPage ==", _app.PageTitle);
    }

    [Fact]
    public void ManagerMail_EmptyIsRefused_AMessageReachesTheServer_AndThePageGoesBack()
    {
        var phone = _app.Open("Contacts & Links");
        var sent = _app.Data.ManagerMails.Count;

        // The screen text is passed as the failure message, so a missing control shows what was on
        // screen.
        Assert.True(phone.Tap("manager@willowcreek.example"), _app.Screen);
        Assert.Equal("== AssociationInfoSendEmailPage ==", _app.PageTitle);
        phone.Tap("Send");
        Assert.Contains("Please fill in all fields.", _app.Screen);
        phone.Tap("OK");
        Assert.Equal(sent, _app.Data.ManagerMails.Count);

        phone.Fill("Your message", "The gate is broken.");
        phone.Tap("Send");
        Assert.Contains("Your message has been sent", _app.Screen);
        var mail = _app.Data.ManagerMails.Last();
        Assert.Equal("manager@willowcreek.example", mail.Address);
        Assert.Equal(Homeowner, mail.ReplyTo);
        Assert.StartsWith("The gate is broken.", mail.Body);
        // The server adds the resident's account number to the body below the typed message.
        Assert.Contains("500100101", mail.Body);

        phone.Tap("OK");
        Assert.Equal("== AssociationInfoPage ==", _app.PageTitle);
    }

    [Fact]
    public void Tickets_SignedLink_IsAcceptedByThePortal_AndAChangedOneIsRefused()
    {
        _app.Open("Tickets & Fitness", "Cedar Ridge");

        Assert.Equal("== TicketsAndFitnessPage ==", _app.PageTitle);
        var url = WebAddress;
        // The portal link carries contact 7002 and a time value; changing either one alone makes
        // the portal answer Forbidden, so both values are covered by the signature.
        Assert.Contains("vmsid=7002&time=", url);
        var (status, page) = Get(url);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("Signed in as contact 7002", page);

        Assert.Equal(HttpStatusCode.Forbidden, Get(url.Replace("vmsid=7002", "vmsid=7003")).Item1);
        // Takes the text between "time=" and the next "&", then adds one to it for the altered
        // link.
        var time = url.Split("time=")[1].Split('&')[0];
        Assert.Equal(HttpStatusCode.Forbidden, Get(url.Replace("time=" + time, "time=" + (long.Parse(time) + 1))).Item1);
    }

    [Fact]
    public void Tickets_NoContactKey_ShowsAccountNotSetUp_WithTheSupportMail()
    {
        // The board member has no contact key in Cedar Ridge, and the server finds none either.
        var phone = _app.Open("Tickets & Fitness", "Cedar Ridge", BoardMember, BoardMemberPassword);

        Assert.Contains("account has not been set up", _app.Screen);
        phone.Tap("Contact");

        // The support mail names the Cedar Ridge account 500200102, and the dialog then returns to
        // the landing page.
        Assert.Contains(phone.Opened, o => o.StartsWith("mail to support@company.example: Account #500200102"));
        Assert.Equal("== LandingPage ==", _app.PageTitle);
    }

    [Fact]
    public void Etrack_TheTicketsTileOpensTheEncryptedPreAuthLink_ThatDecryptsToTheUser()
    {
        // In Willow Creek the same tile opens the eTrack page instead of the signed Tickets link.
        _app.Open("Tickets & Fitness");

        Assert.Equal("== Etrack30Page ==", _app.PageTitle);
        var url = WebAddress;
        Assert.Contains("/idp/mobileclient/preauthredirect?code=", url);
        var (status, page) = Get(url);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Contains("Signed in as Jane Carter, contact 7001 of WC001.", page);

        var code = url.Split("code=")[1];
        // Replaces the fourth-last character of the code with A, or with B if it already is A, so
        // exactly one character always differs; any status other than OK counts as a refusal.
        var changed = url.Replace(code, code[..^4] + (code[^4] == 'A' ? 'B' : 'A') + code[^3..]);
        Assert.NotEqual(HttpStatusCode.OK, Get(changed).Item1);
    }

    [Fact]
    public void Etrack_NoContactKey_TheDialogReturnsToThePreviousPage()
    {
        // Clears the homeowner's Willow Creek contact key under the lock so the eTrack branch with
        // no key is taken; the finally block restores 7001.
        var membership = _app.Data.Memberships.Single(m => m.UserId == 1001 && m.CommunityId == 1);
        lock (_app.Data.Lock)
            membership.ResidentContactKey = null;
        try
        {
            var phone = _app.Open("Tickets & Fitness");

            Assert.Contains("account has not been set up", _app.Screen);
            phone.Tap("Cancel");
            Assert.Equal("== LandingPage ==", _app.PageTitle);
        }
        finally
        {
            lock (_app.Data.Lock)
                membership.ResidentContactKey = 7001;
        }
    }

    [Fact]
    public void RoomSchedule_APickedDate_GivesTheSchedulePageForThatDate()
    {
        var phone = _app.Open("Room Schedule", "Cedar Ridge");
        var day = DateTime.Today.AddDays(10);

        // The schedule address ends with the community code and the date as two-digit month,
        // two-digit day and four-digit year, starting at today.
        Assert.EndsWith("/web/roomschedule/CR002/" + DateTime.Today.ToString("MMddyyyy"), WebAddress);
        // SetDate(1, day) sets the page's date picker, and the address follows the new date.
        phone.SetDate(1, day);

        Assert.EndsWith("/web/roomschedule/CR002/" + day.ToString("MMddyyyy"), WebAddress);
        var (status, page) = Get(WebAddress);
        Assert.Equal(HttpStatusCode.OK, status);
        // The page prints the date with full month name and invariant culture, so the check does
        // not depend on the machine's locale.
        Assert.Contains(day.ToString("MMMM d, yyyy", System.Globalization.CultureInfo.InvariantCulture), page);

        phone.Tap("Back");
        Assert.Equal("== LandingPage ==", _app.PageTitle);
    }

    [Fact]
    public void PropertyDocuments_GroupedByType_OpeningOneSavesAndOpensIt()
    {
        var phone = _app.Open("Property Documents", "Cedar Ridge");

        var screen = _app.Screen;
        Assert.Contains("<Rules and Regulations>", screen);
        Assert.Contains("<Governing Documents>", screen);
        // Groups start collapsed, so no file name shows until its group is tapped.
        Assert.DoesNotContain("Parking Policy.pdf", screen);

        phone.Tap("Rules and Regulations");
        Assert.Contains("<Pool Rules.pdf>", _app.Screen);
        phone.Tap("Parking Policy.pdf");

        var opened = phone.Opened.Last();
        Assert.StartsWith("file ", opened);
        Assert.EndsWith("Parking Policy.pdf", opened);
        // The opened entry is a saved file whose text must equal the server document's content.
        Assert.Equal("Parking policy of Cedar Ridge.", File.ReadAllText(opened["file ".Length..]));
    }

    [Fact]
    public void PropertyDocuments_ANewerDocumentIsMarkedChanged_UntilItIsOpened()
    {
        var phone = _app.Open("Property Documents", "Cedar Ridge");
        var document = _app.Data.PropertyDocuments.Single(d => d.FullPath == "docs/Bylaws.pdf");
        var modified = document.Modified;
        // Setting Modified to today makes the server copy newer than the one the phone has seen,
        // and leaving and reopening the page reloads the list.
        lock (_app.Data.Lock)
            document.Modified = DateTime.Today;
        try
        {
            phone.Tap("Back");
            phone.Tap("Property Documents");
            // The changed marks (circle.png) follow these flags; the screen shows no icons beside texts.
            string Changed() => phone.Invoke(() => string.Join(", ", ((DisclosureDocumentsViewModel)phone.CurrentPage.BindingContext).FilesList
                .SelectMany(group => new[] { group }.Where(g => g.HasChanged).Select(g => g.Description)
                    .Concat(group.LocalFiles.Where(f => f.HasChanged).Select(f => f.Name)))));
            // Both the group and the file are flagged, so the mark shows on the closed group as
            // well.
            Assert.Equal("Governing Documents, Bylaws.pdf", Changed());

            phone.Tap("Governing Documents");
            phone.Tap("Bylaws.pdf");
            // Opening the file clears both flags.
            Assert.Equal("", Changed());
            Assert.Contains("<Bylaws.pdf>", _app.Screen);
        }
        finally
        {
            lock (_app.Data.Lock)
                document.Modified = modified;
        }
    }

    [Fact]
    public void Faq_GroupedByCategory_Expands_SearchFilters_AndNoMatchShowsTheNoItemsText()
    {
        var phone = _app.Open("FAQ", "Cedar Ridge");

        Assert.Contains("<Assessments>", _app.Screen);
        Assert.Contains("<Amenities>", _app.Screen);
        Assert.DoesNotContain("Can I pay online?", _app.Screen);
        phone.Tap("Assessments");
        Assert.Contains("Can I pay online?", _app.Screen);
        Assert.DoesNotContain("When is the pool open?", _app.Screen);

        phone.Fill("Search", "pool");
        // The search runs on the search.png tap, not while typing, and shows only the matching
        // questions.
        phone.Tap("search.png");
        Assert.DoesNotContain("<Assessments>", _app.Screen);
        Assert.Contains("When is the pool open?", _app.Screen);

        phone.Fill("Search", "elevator");
        phone.Tap("search.png");
        // When nothing matches, the groups are hidden and the no-items text is shown.
        Assert.Contains("There are no questions to show.", _app.Screen);
        Assert.DoesNotContain("<Amenities>", _app.Screen);

        // Clearing the search restores every group and hides the no-items text.
        phone.Tap("clear.png");
        Assert.Contains("<Assessments>", _app.Screen);
        Assert.Contains("<Amenities>", _app.Screen);
        Assert.DoesNotContain("There are no questions to show.", _app.Screen);
    }
}
