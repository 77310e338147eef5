/*
 * Exercises the guest pass pages, the external pass portal, the resident directory and the
 * resident's own directory profile against the shared server data. Tests that change guests or the
 * resident record first take a deep copy of it and restore it in finally. Feature flags switched
 * on for community 2 are switched off again the same way. SearchGuest is the common way to bring
 * one guest to the first row so that row actions such as edit or mail apply to them.
 */
using System.Text.Json;
using PelraNor.Data;
using PelraNor.Device;
using PelraNor.Server;
using Xunit;
using static PelraNor.Tests.AppFixture;

namespace PelraNor.Tests;

/// <summary>
/// Guest passes (list, add, edit, revoke, e-pass), the guest pass portal, the resident directory
/// and the user's directory profile.
/// </summary>
[Collection("app")]
public class GuestPassAndDirectoryTests
{
    /// <summary>
    /// The collection's shared fixture; changes here are seen by other test classes, so every test
    /// undoes its own changes.
    /// </summary>
    readonly AppFixture _app;

    /// <summary>
    /// Receives the shared fixture from the "app" collection.
    /// </summary>
    public GuestPassAndDirectoryTests(AppFixture app)
    {
        _app = app;
    }


    /// <summary>Narrows the list to the guests whose name holds name, so the first row is theirs.</summary>
    void SearchGuest(Phone phone, string name)
    {
        phone.Fill("Search", name);
        // Typing alone does not filter the list; the search image applies it.
        phone.Tap("search.png");
    }

    /// <summary>A copy of the server's guests.</summary>
    List<DwellingGuestRecord> Guests()
    {
        // Serialising and deserialising produces new record objects. Later edits to the server's
        // records therefore leave the snapshot untouched.
        lock (_app.Data.Lock)
            return JsonSerializer.Deserialize<List<DwellingGuestRecord>>(JsonSerializer.Serialize(_app.Data.DwellingGuests));
    }

    /// <summary>
    /// Refills the existing list object under the lock instead of replacing it, so the server keeps
    /// using the same list.
    /// </summary>
    void RestoreGuests(List<DwellingGuestRecord> guests)
    {
        lock (_app.Data.Lock)
        {
            _app.Data.DwellingGuests.Clear();
            _app.Data.DwellingGuests.AddRange(guests);
        }
    }

    /// <summary>
    /// The first page holds the unexpired passes. Expired ones come on page 2, and search narrows
    /// the list without regard to case or surrounding spaces.
    /// </summary>
    [Fact]
    public void GuestPasses_ListTheHouseholdsGuests_ExpiredLast_TenAPage_AndSearchNarrows()
    {
        var phone = _app.Open("Guest Passes");

        var screen = _app.Screen;
        Assert.StartsWith("== GuestPassesPage ==", screen);
        Assert.Contains("- Brooks, Emma | 05/01/30 - 05/03/30", screen);
        Assert.DoesNotContain("Moore, Ella", screen);
        Assert.DoesNotContain("Adams, Grace", screen);
        Assert.Contains("1 of 2", screen);

        phone.Tap("arrowright.png");
        screen = _app.Screen;
        Assert.Contains("2 of 2", screen);
        Assert.True(screen.IndexOf("Adams, Grace") < screen.IndexOf("Evans, Liam"));
        Assert.DoesNotContain("Brooks, Emma", screen);

        // The padding and capitals in " DI " still match the guest's surname.
        SearchGuest(phone, " DI ");
        screen = _app.Screen;
        Assert.Contains("Diaz, Sofia", screen);
        Assert.DoesNotContain("Brooks, Emma", screen);

        // Cedar Ridge's guest passes have no home of this user: none is listed, and none is added.
        var before = Guests();
        // Turning on the guest passes tile for community 2 lets the page be used there. That
        // community has no home for this user, though.
        _app.Data.SetFeatureActive(2, Constants.CommunityGuestPassesMenuFeature, true);
        try
        {
            phone.Pick("", "Cedar Ridge");
            Assert.DoesNotContain("Diaz, Sofia", _app.Screen);
            phone.Tap("Add Guest");
            phone.Fill("required", "Nora");
            phone.Fill("required #2", "Quinn");
            phone.Tap("Save");
            // Save with both names filled still adds no guest, because there is no home to attach
            // it to.
            Assert.Equal(before.Count, Guests().Count);
        }
        finally
        {
            // Flag and guest list are put back even if an assertion above fails.
            _app.Data.SetFeatureActive(2, Constants.CommunityGuestPassesMenuFeature, false);
            RestoreGuests(before);
        }
    }

    [Fact]
    public void AddGuest_IsStored_AndListed_EndDateKeptWithinThePassTypesDays_MissingNameRefused()
    {
        var before = Guests();
        try
        {
            var phone = _app.Open("Guest Passes");
            phone.Tap("Add Guest");
            Assert.StartsWith("== AddNewGuestPage ==", _app.Screen);
            // A new guest starts on the Day Pass type.
            Assert.Contains("pick = Day Pass", _app.Screen);

            // Only the first name is filled, so Save is refused and nothing is stored.
            phone.Fill("required", "Nora");
            phone.Tap("Save");
            Assert.Contains("Please fill in all fields.", _app.Screen);
            phone.Tap("OK");
            Assert.Equal(before.Count, Guests().Count);

            var start = DateTime.Today.AddDays(3);
            phone.Pick("", "Weekend Pass");
            // Setting the start date moves the end date to the same day.
            phone.SetDate(1, start);
            Assert.Contains($"date 2 = {start:yyyy-MM-dd}", _app.Screen);
            // An end date 30 days out is pulled back to start+2, the last day the Weekend Pass
            // allows.
            phone.SetDate(2, start.AddDays(30));
            Assert.Contains($"date 2 = {start.AddDays(2):yyyy-MM-dd}", _app.Screen);
            phone.Fill("required #2", "Quinn");
            phone.Fill("optional", "nora.quinn@example.com");
            phone.Tap("Save");

            var added = Guests().Single(g => g.LastName == "Quinn");
            // The stored record carries the pass type id as the string "2", the clamped end date,
            // the optional e-mail and the user's home id.
            Assert.Equal(("Nora", "2", start, start.AddDays(2), "nora.quinn@example.com", 4101),
                (added.FirstName, added.PassTypeID, added.StartDate, added.EndDate, added.Email, added.HomeID));
            Assert.StartsWith("== GuestPassesPage ==", _app.Screen);
            SearchGuest(phone, "quinn");
            Assert.Contains("Quinn, Nora", _app.Screen);
        }
        finally
        {
            RestoreGuests(before);
        }
    }

    /// <summary>
    /// Edits a guest's e-mail, then checks that revoking asks for confirmation and deletes only on
    /// Yes.
    /// </summary>
    [Fact]
    public void EditGuest_ChangesIt_AndRevoke_RemovesItAfterConfirmation()
    {
        var before = Guests();
        try
        {
            var phone = _app.Open("Guest Passes");
            SearchGuest(phone, "Diaz");
            phone.Tap("edit.png");
            Assert.Contains("Edit Guest", _app.Screen);
            // The edit page opens with the guest's stored pass type already picked.
            Assert.Contains("pick = Extended Stay", _app.Screen);

            phone.Fill("optional", "sofia@example.org");
            phone.Tap("Save");
            Assert.Equal("sofia@example.org", Guests().Single(g => g.LastName == "Diaz").Email);
            Assert.StartsWith("== GuestPassesPage ==", _app.Screen);

            // After Save the list is shown afresh, so the search is done again to reach the row.
            SearchGuest(phone, "Diaz");
            phone.Tap("edit.png");
            phone.Tap("Revoke");
            Assert.Contains("Revoke the guest pass of Sofia Diaz?", _app.Screen);
            // No closes the confirmation and leaves the guest stored.
            phone.Tap("No");
            Assert.Contains(Guests(), g => g.LastName == "Diaz");

            phone.Tap("Revoke");
            phone.Tap("Yes");
            Assert.DoesNotContain(Guests(), g => g.LastName == "Diaz");
            Assert.StartsWith("== GuestPassesPage ==", _app.Screen);
            Assert.DoesNotContain("Diaz, Sofia", _app.Screen);
        }
        finally
        {
            RestoreGuests(before);
        }
    }

    /// <summary>
    /// The prompt names the guest's stored e-mail; a send is recorded in SentEpasses only after
    /// Yes.
    /// </summary>
    [Fact]
    public void SendEpass_ToAGuestWithEmail_IsSentOnlyOnYes()
    {
        var phone = _app.Open("Guest Passes");
        // Count before any tap, so a No can be shown to add nothing.
        var sent = _app.Data.SentEpasses.Count;

        SearchGuest(phone, "Brooks");
        phone.Tap("mail.png");
        Assert.Contains("email a copy of this request to emma.brooks@example.com", _app.Screen);
        phone.Tap("No");
        Assert.Equal(sent, _app.Data.SentEpasses.Count);

        phone.Tap("mail.png");
        phone.Tap("Yes");
        Assert.Contains("Your guest pass has been sent to your guest.", _app.Screen);
        Assert.Equal("emma.brooks@example.com", _app.Data.SentEpasses.Last().Email);
        phone.Tap("OK");
    }

    /// <summary>
    /// With the portal feature on in community 2, guest passes open an embedded portal instead of
    /// the guest list.
    /// </summary>
    [Fact]
    public void GuestPassPortal_ShowsThePortal_APassLinkShowsItsImage_BackClosesTheImageFirst()
    {
        _app.Data.SetFeatureActive(2, Constants.CommunityGuestPassesABDiMenuFeature, true);
        try
        {
            var phone = _app.SignIn(Homeowner, HomeownerPassword);
            phone.Pick("", "Cedar Ridge");
            phone.Tap("Guest Passes");

            Assert.StartsWith("== ABDiPassesPage ==", _app.Screen);
            // Finds the single "web: " line and strips its five-character prefix to get the portal
            // address.
            var portal = _app.Screen.Split('\n').Single(l => l.StartsWith("web: ")).Substring(5).Trim();
            Assert.EndsWith("/abdi/portal/2", portal);

            // An unknown pass token raises an alert and does not open the image overlay.
            phone.Web(portal + "/pass?passDownloadToken=NO-SUCH-PASS");
            Assert.Contains("The pass could not be loaded.", _app.Screen);
            phone.Tap("OK");
            Assert.DoesNotContain("close_white.png", _app.Screen);

            // A valid token plus a URL-encoded wallet link opens the pass image overlay.
            phone.Web(portal + "/pass?passDownloadToken=PT-4F21A9&walletLink=https%3A%2F%2Fpay.example%2Fsave");
            Assert.Contains("close_white.png", _app.Screen);

            // The first Back closes the overlay and clears the page's custom back handling. The
            // second Back then leaves for the landing page.
            phone.Back();
            Assert.StartsWith("== ABDiPassesPage ==", _app.Screen);
            Assert.DoesNotContain("close_white.png", _app.Screen);
            Assert.False(NavigationManager.HasCustomBackLogic);

            phone.Back();
            Assert.StartsWith("== LandingPage ==", _app.Screen);
        }
        finally
        {
            _app.Data.SetFeatureActive(2, Constants.CommunityGuestPassesABDiMenuFeature, false);
        }
    }

    /// <summary>
    /// Only residents who are listed appear, and private fields are hidden. Taps on e-mail, phone
    /// and address hand off to mail, dialer and maps.
    /// </summary>
    [Fact]
    public void ResidentDirectory_ListsThePublicFields_SearchNarrows_TapsOpenMailDialerAndMaps()
    {
        var phone = _app.Open("Resident Directory");

        var screen = _app.Screen;
        Assert.StartsWith("== ResidentDirectoryPage ==", screen);
        Assert.Contains("Carter, Jane (Janie)", screen);
        Assert.Contains("(512) 555-0162", screen);
        // Tom Nguyen is not listed; Maria keeps her cell phone private.
        Assert.DoesNotContain("Nguyen", screen);
        Assert.DoesNotContain("555-0161", screen);

        // The search ignores case and surrounding spaces.
        phone.Fill("Search", "  ALV ");
        phone.Tap("search.png");
        screen = _app.Screen;
        Assert.Contains("Alvarez, Maria", screen);
        Assert.DoesNotContain("Carter, Jane", screen);

        phone.Tap("maria.alvarez@example.com");
        phone.Tap("555-0162");
        phone.Tap("118 Willow Creek Dr");
        Assert.Contains("mailto:maria.alvarez@example.com", phone.Opened);
        Assert.Contains("tel:5125550162", phone.Opened);
        // Maps receives the street address with city and state appended.
        Assert.Contains("map 118 Willow Creek Dr, Austin, TX", phone.Opened);
    }

    /// <summary>
    /// Adds 150 listed residents to community 1 to test paging by a hundred and paging within a
    /// search.
    /// </summary>
    [Fact]
    public void ResidentDirectory_PagesByAHundred_AndNextKeepsTheSearch()
    {
        // Names run from Test000 to Test149. They share one surname so that both search and
        // cleanup can find them.
        lock (_app.Data.Lock)
            for (var i = 0; i < 150; i++)
                _app.Data.Residents.Add(new ResidentRecord { CommunityId = 1, FirstName = $"Test{i:000}", LastName = "Zeta", Address = $"{i} Test Ln", IsListing = true });
        try
        {
            var phone = _app.Open("Resident Directory");
            Assert.Contains("1 - 100", _app.Screen);
            phone.Tap("arrowright.png");
            // The range ends at 153, which shows three listed residents from the seed data on top
            // of the 150 added.
            Assert.Contains("101 - 153", _app.Screen);
            phone.Tap("arrowleft.png");
            Assert.Contains("1 - 100", _app.Screen);

            // "test1" matches Test100 through Test149 only; Test099 and the lower names have no
            // "t1" after "Tes".
            phone.Fill("Search", "test1");
            phone.Tap("search.png");
            Assert.Contains("Zeta, Test100", _app.Screen);
            Assert.DoesNotContain("Zeta, Test099", _app.Screen);

            phone.Fill("Search", "zeta");
            phone.Tap("search.png");
            phone.Tap("arrowright.png");
            var screen = _app.Screen;
            // The 150 search matches give a second page of 101 - 150 with no further next arrow.
            // Next therefore kept the search instead of paging the whole list.
            Assert.Contains("101 - 150", screen);
            Assert.DoesNotContain("Alvarez, Maria", screen);
            Assert.DoesNotContain("arrowright.png", screen);
        }
        finally
        {
            lock (_app.Data.Lock)
                _app.Data.Residents.RemoveAll(r => r.LastName == "Zeta");
        }
    }

    [Fact]
    public void ResidentDirectory_InACommunityWithoutIt_GoesToTheLandingPage()
    {
        // Only the menu feature is turned on for community 2, so the tile shows there. Tapping it
        // still returns to the landing page.
        _app.Data.SetFeatureActive(2, Constants.ResidentDirectoryMenuFeature, true);
        try
        {
            var phone = _app.SignIn(Homeowner, HomeownerPassword);
            phone.Pick("", "Cedar Ridge");
            phone.Tap("Resident Directory");

            Assert.StartsWith("== LandingPage ==", _app.Screen);
            Assert.Contains("Cedar Ridge Community Association", _app.Screen);
        }
        finally
        {
            _app.Data.SetFeatureActive(2, Constants.ResidentDirectoryMenuFeature, false);
        }
    }

    /// <summary>
    /// Deep copy of the resident record for user 1001 in community 1.
    /// </summary>
    ResidentRecord Jane()
    {
        lock (_app.Data.Lock)
            return JsonSerializer.Deserialize<ResidentRecord>(JsonSerializer.Serialize(_app.Data.Residents.First(r => r.CommunityId == 1 && r.UserId == 1001)));
    }

    /// <summary>
    /// Removes every record for that user and community, then puts the copy first, where Jane()
    /// looks with First.
    /// </summary>
    void RestoreJane(ResidentRecord jane)
    {
        lock (_app.Data.Lock)
        {
            _app.Data.Residents.RemoveAll(r => r.CommunityId == 1 && r.UserId == 1001);
            _app.Data.Residents.Insert(0, jane);
        }
    }

    /// <summary>
    /// Each profile field is edited through its own popup, and Save both stores the record and
    /// returns to the directory.
    /// </summary>
    [Fact]
    public void MyProfile_EditsThroughThePopups_SaveStoresIt_AndTheDirectoryShowsTheChange()
    {
        var before = Jane();
        try
        {
            var phone = _app.Open("Resident Directory");
            phone.Tap("My Profile");
            var screen = _app.Screen;
            Assert.StartsWith("== ResidentDirectoryProfilePage ==", screen);
            Assert.Contains("Jane Carter", screen);
            Assert.Contains("toggle 3 (on)", screen);

            // Nickname, e-mail, cell and home each have an edit image, in that order.
            phone.Tap("edit.png");
            Assert.StartsWith("== popup InputStringAlertPage", _app.Screen);
            phone.Fill("", "Jay");
            phone.Tap("OK");
            Assert.Contains("Jay", _app.Screen);

            phone.Tap("edit.png");
            phone.Fill("", "Nobody");
            // Cancel discards the typed value and keeps the earlier nickname.
            phone.Tap("Cancel");
            Assert.Contains("Jay", _app.Screen);

            // The fourth edit image is the home phone. Its masked popup shows ten digits with the
            // area code in parentheses.
            phone.Tap("edit.png #4");
            Assert.StartsWith("== popup InputMaskedStringPage", _app.Screen);
            phone.Fill("", "5125550199");
            phone.Tap("OK");
            Assert.Contains("(512) 555-0199", _app.Screen);

            // Toggle 3 turns the cell phone off and toggle 4 turns the home phone on.
            phone.Toggle(3);
            phone.Toggle(4);
            phone.Tap("Save");

            var jane = Jane();
            // The home phone is stored with dashes, whatever the popup showed.
            Assert.Equal(("Jay", "512-555-0199", false, true), (jane.Nickname, jane.HomePhone, jane.IsCellPhone, jane.IsHomePhone));
            screen = _app.Screen;
            Assert.StartsWith("== ResidentDirectoryPage ==", screen);
            Assert.Contains("Carter, Jane (Jay)", screen);
            Assert.Contains("(512) 555-0199", screen);
            // With the cell phone made private, its number is gone from the directory.
            Assert.DoesNotContain("555-0141", screen);
        }
        finally
        {
            RestoreJane(before);
        }
    }

    [Fact]
    public void MyProfile_ABadEmailIsRefused_AndNothingIsStored()
    {
        var before = Jane();
        try
        {
            var phone = _app.Open("Resident Directory");
            phone.Tap("My Profile");
            // The second edit image is the e-mail.
            phone.Tap("edit.png #2");
            phone.Fill("", "jane.example.com");
            phone.Tap("OK");
            phone.Tap("Save");

            // The bad e-mail passes the popup's OK and is refused only at Save, leaving the stored
            // e-mail unchanged.
            Assert.Contains("Please enter a valid e-mail address.", _app.Screen);
            phone.Tap("OK");
            Assert.StartsWith("== ResidentDirectoryProfilePage ==", _app.Screen);
            Assert.Equal(before.Email, Jane().Email);
        }
        finally
        {
            RestoreJane(before);
        }
    }
}
