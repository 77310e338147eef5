/*
 * These tests open the board member's pages in Willow Creek and check figures, list rows and their
 * order on the rendered screen, along with the files the phone opened and the records the server
 * stored. Several tests set the user's Cedar Ridge membership Role to 1 so that community shows
 * board pages, and set it back to 0 in finally. RowsTotal sums the currency at the end of each
 * list row, so a dashboard figure can be compared with its detail rows. Upload tests decode the
 * stored bytes in _app.Data.BoardDocuments to confirm which content was saved.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using PelraNor.Data;
using PelraNor.Device;
using PelraNor.Server;
using Xunit;
using static PelraNor.Tests.AppFixture;

namespace PelraNor.Tests;

/// <summary>
/// A board member's dashboard and its detail lists, the association documents, and the board
/// documents library with its uploads from the phone and from Dropbox.
/// </summary>
[Collection("app")]
public class BoardVueTests
{
    readonly AppFixture _app;

    public BoardVueTests(AppFixture app)
    {
        _app = app;
    }


    /// <summary>The board member's place in Cedar Ridge, where the seed makes the user a homeowner.</summary>
    MembershipRecord CedarRidgeMembership()
    {
        // Single throws if the seed has no membership for this user and community, or more than
        // one.
        var userId = _app.Data.FindUserByEmail(BoardMember).Id;
        lock (_app.Data.Lock)
            return _app.Data.Memberships.Single(m => m.UserId == userId && m.CommunityId == 2);
    }

    /// <summary>
    /// Parses en-US currency text; for example, "-$38,400.00" becomes -38400.00.
    /// </summary>
    static decimal Amount(string text) => decimal.Parse(text, NumberStyles.Currency, new CultureInfo("en-US"));

    /// <summary>The amounts at the end of the screen's list rows.</summary>
    static decimal RowsTotal(string screen) =>
        Regex.Matches(screen, @"^- .*\| (-?\$[\d,.]+)$", RegexOptions.Multiline).Sum(m => Amount(m.Groups[1].Value));

    [Fact]
    public void Dashboard_ShowsTheFourFigures_AndEachTileListsRowsThatAddUpToIt()
    {
        var phone = _app.Open("Board Dashboard", "Willow Creek", BoardMember, BoardMemberPassword);

        var screen = _app.Screen;
        Assert.StartsWith("== BoardVuePage ==", screen);
        Assert.Contains("<$63,250.75>", screen);
        Assert.Contains("<$232,400.10>", screen);
        Assert.Contains("<$46,724.50>", screen);
        Assert.Contains("<$4,925.00>", screen);

        // Each tile opens its detail page, whose rows must add up to the tile's figure; Back
        // returns to the dashboard before the next tile.
        foreach (var (tile, figure, page) in new[]
        {
            ("Operating", "$63,250.75", "OperationDetailPage"),
            ("Reserve", "$232,400.10", "OperationDetailPage"),
            ("Year To Date Net", "$46,724.50", "OperationDetailPage"),
            ("Open AR", "$4,925.00", "ARBalanceAndPrepaidsPage"),
        })
        {
            // Tap returns whether the text was found on the screen, so a missing tile fails here.
            Assert.True(phone.Tap(tile));
            Assert.Equal($"== {page} ==", _app.PageTitle);
            Assert.Contains(tile, _app.Screen);
            Assert.Equal(Amount(figure), RowsTotal(_app.Screen));
            phone.Tap("Back");
        }
        // What was spent shows against the year's net.
        phone.Tap("Year To Date Net");
        Assert.Contains("- 5010 | Landscaping | Expense | -$38,400.00", _app.Screen);
    }

    [Fact]
    public void Dashboard_ChangingCommunity_ShowsThatCommunitysFigures_OrTheLandingPageToAHomeowner()
    {
        var phone = _app.Open("Board Dashboard", "Willow Creek", BoardMember, BoardMemberPassword);
        // With Role 0 in Cedar Ridge, the seed's homeowner role sends the dashboard to the landing
        // page.
        phone.Pick("", "Cedar Ridge");
        Assert.Equal("== LandingPage ==", _app.PageTitle);

        // Role is changed on the stored record, and the app is opened again so the new sign-in
        // reads it.
        CedarRidgeMembership().Role = 1;
        try
        {
            phone = _app.Open("Board Dashboard", "Willow Creek", BoardMember, BoardMemberPassword);
            phone.Pick("", "Cedar Ridge");

            var screen = _app.Screen;
            Assert.StartsWith("== BoardVuePage ==", screen);
            Assert.Contains("<$20,310.00>", screen);
            Assert.Contains("<-$3,500.00>", screen);
            // Willow Creek's operating figure must be gone, which shows the figures were replaced
            // rather than merged.
            Assert.DoesNotContain("$63,250.75", screen);
        }
        finally
        {
            CedarRidgeMembership().Role = 0;
        }
    }

    [Fact]
    public void Dashboard_WithoutFinancialData_HidesTheTilesAndSaysSo()
    {
        List<BoardAccountRecord> cedarAccounts;
        lock (_app.Data.Lock)
        {
            // Cedar Ridge's accounts are copied out before removal, so the finally block can add
            // them back.
            cedarAccounts = _app.Data.BoardAccounts.Where(a => a.CommunityId == 2).ToList();
            _app.Data.BoardAccounts.RemoveAll(a => a.CommunityId == 2);
        }
        CedarRidgeMembership().Role = 1;
        try
        {
            var phone = _app.Open("Board Dashboard", "Willow Creek", BoardMember, BoardMemberPassword);
            // Willow Creek still shows its tiles, so the missing-data message comes only from the
            // switch.
            Assert.Contains("<Operating>", _app.Screen);

            phone.Pick("", "Cedar Ridge");

            var screen = _app.Screen;
            Assert.Contains("Financial information is not available for this community.", screen);
            Assert.DoesNotContain("<Operating>", screen);
            // Document tiles stay visible even without financial data.
            Assert.Contains("<Board Documents>", screen);
        }
        finally
        {
            CedarRidgeMembership().Role = 0;
            lock (_app.Data.Lock)
                _app.Data.BoardAccounts.AddRange(cedarAccounts);
        }
    }

    [Fact]
    public void AssociationDocuments_GroupedByTypeThenYear_ATappedDocumentIsDownloadedAndOpened()
    {
        var phone = _app.Open("Association Documents", "Willow Creek", BoardMember, BoardMemberPassword);
        Assert.Equal("== AssociationDocumentsPage ==", _app.PageTitle);

        phone.Tap("Balance Sheet");
        var screen = _app.Screen;
        // Groups are ordered by type, with years newest first inside a type, all before the next
        // type's group.
        Assert.True(screen.IndexOf("<2025>") < screen.IndexOf("<2024>"));
        Assert.True(screen.IndexOf("<2024>") < screen.IndexOf("<Budget>"));
        phone.Tap("2025");
        // Within a year, files are listed newest first.
        Assert.True(_app.Screen.IndexOf("<Balance Sheet 2025-02.pdf>") < _app.Screen.IndexOf("<Balance Sheet 2025-01.pdf>"));

        // Clearing Opened first lets Single check that this tap opened exactly one file.
        phone.Opened.Clear();
        phone.Tap("Balance Sheet 2025-02.pdf");

        var opened = Assert.Single(phone.Opened);
        Assert.EndsWith("Balance Sheet 2025-02.pdf", opened);
        // Each Opened entry starts with "file " and then the path, and the slice drops that prefix
        // to read the downloaded content.
        Assert.Contains("Balance Sheet February 2025", File.ReadAllText(opened["file ".Length..]));
    }

    [Fact]
    public void AssociationDocuments_ChangingCommunity_ReplacesTheGroups()
    {
        CedarRidgeMembership().Role = 1;
        try
        {
            var phone = _app.Open("Association Documents", "Willow Creek", BoardMember, BoardMemberPassword);
            phone.Pick("", "Cedar Ridge");
            Assert.DoesNotContain("<Balance Sheet>", _app.Screen);
            phone.Pick("", "Willow Creek");

            var screen = _app.Screen;
            // Switching back to Willow Creek yields one of each group, so the switch replaced the
            // list rather than adding to it.
            Assert.Single(Regex.Matches(screen, "<Balance Sheet>"));
            Assert.Single(Regex.Matches(screen, "<Budget>"));
        }
        finally
        {
            CedarRidgeMembership().Role = 0;
        }
    }

    [Fact]
    public void BoardDocuments_OpensFolders_GoesBackUpByArrowAndBackKey_AndOpensAFile()
    {
        var phone = _app.Open("Board Documents", "Willow Creek", BoardMember, BoardMemberPassword);
        var screen = _app.Screen;
        Assert.Equal("== BoardDocumentsPage ==", _app.PageTitle);
        // Folders first, then files, each by name.
        Assert.True(screen.IndexOf("<Contracts>") < screen.IndexOf("<Minutes>"));
        Assert.True(screen.IndexOf("<Minutes>") < screen.IndexOf("<Bylaws.pdf>"));
        Assert.DoesNotContain("arrowup.png", screen);

        phone.Tap("Minutes");
        phone.Tap("2024");
        Assert.Contains("<December Minutes.pdf>", _app.Screen);
        Assert.DoesNotContain("<January Minutes.pdf>", _app.Screen);

        // Back returns true when the page handles the key itself, here by going up from 2024 to
        // Minutes.
        Assert.True(phone.Back());
        Assert.Contains("<January Minutes.pdf>", _app.Screen);
        phone.Tap("arrowup.png");
        Assert.Contains("<Bylaws.pdf>", _app.Screen);
        // At the root the back key is the app's again.
        Assert.False(NavigationManager.HasCustomBackLogic);

        phone.Opened.Clear();
        phone.Tap("Bylaws.pdf");
        Assert.EndsWith("Bylaws.pdf", Assert.Single(phone.Opened));
    }

    [Fact]
    public void BoardDocuments_PagesThroughMoreThan100Files_AndSearchesByName()
    {
        lock (_app.Data.Lock)
        {
            // The folder record and 105 files go into community 1, and the finally block removes
            // them all by path prefix.
            _app.Data.BoardDocuments.Add(new BoardDocumentRecord { CommunityId = 1, Path = "/Invoices", IsFolder = true });
            for (var i = 1; i <= 105; i++)
                _app.Data.BoardDocuments.Add(new BoardDocumentRecord { CommunityId = 1, Path = $"/Invoices/Invoice {i:000}.pdf" });
        }
        try
        {
            var phone = _app.Open("Board Documents", "Willow Creek", BoardMember, BoardMemberPassword);
            phone.Tap("Invoices");
            Assert.Contains("1 - 100", _app.Screen);
            Assert.Contains("<Invoice 100.pdf>", _app.Screen);
            Assert.DoesNotContain("<Invoice 101.pdf>", _app.Screen);

            phone.Tap("arrowright.png");
            Assert.Contains("101 - 105", _app.Screen);
            Assert.Contains("<Invoice 105.pdf>", _app.Screen);
            Assert.DoesNotContain("arrowright.png", _app.Screen);

            phone.Tap("arrowleft.png");
            Assert.Contains("1 - 100", _app.Screen);
            Assert.Contains("<Invoice 001.pdf>", _app.Screen);

            // "invoice 10" matches Invoice 100 through 105 regardless of case but not "Invoice
            // 010.pdf", and six hits fit one page, so there is no right arrow.
            phone.Fill("Search", "invoice 10");
            phone.Tap("search.png");
            var found = Regex.Matches(_app.Screen, @"<Invoice \d+\.pdf>").Select(m => m.Value).ToList();
            Assert.Equal(new[] { "<Invoice 100.pdf>", "<Invoice 101.pdf>", "<Invoice 102.pdf>", "<Invoice 103.pdf>", "<Invoice 104.pdf>", "<Invoice 105.pdf>" }, found);
            Assert.DoesNotContain("arrowright.png", _app.Screen);

            phone.Tap("clear.png");
            Assert.Contains("1 - 100", _app.Screen);
        }
        finally
        {
            lock (_app.Data.Lock)
                _app.Data.BoardDocuments.RemoveAll(d => d.Path.StartsWith("/Invoices"));
        }
    }

    [Fact]
    public void BoardDocuments_LocalFile_IsUploadedIntoTheFolderShown_ReplacingOneOfTheSameName()
    {
        // A random suffix keeps the temp file and uploaded name unique across runs.
        var path = Path.Combine(Path.GetTempPath(), "Agenda-" + Guid.NewGuid().ToString("N")[..8] + ".pdf");
        var name = Path.GetFileName(path);
        try
        {
            var phone = _app.Open("Board Documents", "Willow Creek", BoardMember, BoardMemberPassword);
            phone.Tap("Minutes");
            File.WriteAllText(path, "first agenda");
            // PickedFile is the local path that the plus button uploads into the folder shown.
            phone.PickedFile = path;

            phone.Tap("plus.png");

            Assert.Contains($"<{name}>", _app.Screen);
            Assert.Contains("<January Minutes.pdf>", _app.Screen);
            Assert.Equal("first agenda", Encoding.UTF8.GetString(_app.Data.BoardDocuments.Single(d => d.Path == "/Minutes/" + name).Data));

            File.WriteAllText(path, "second agenda");
            // A second upload under the same name leaves a single row and replaces the stored
            // content.
            phone.Tap("plus.png");

            Assert.Single(Regex.Matches(_app.Screen, Regex.Escape($"<{name}>")));
            Assert.Equal("second agenda", Encoding.UTF8.GetString(_app.Data.BoardDocuments.Single(d => d.Path == "/Minutes/" + name).Data));
        }
        finally
        {
            File.Delete(path);
            lock (_app.Data.Lock)
                _app.Data.BoardDocuments.RemoveAll(d => d.Path == "/Minutes/" + name);
        }
    }

    [Fact]
    public void BoardDocuments_DropboxFile_IsUploadedIntoTheFolderShown()
    {
        try
        {
            var phone = _app.Open("Board Documents", "Willow Creek", BoardMember, BoardMemberPassword);
            phone.Tap("Contracts");

            // The Dropbox browser lists folders before files, and inside a folder it shows an up
            // arrow.
            phone.Tap("dropbox.png");
            Assert.Equal("== FilesPage ==", _app.PageTitle);
            Assert.True(_app.Screen.IndexOf("<Board Packets>") < _app.Screen.IndexOf("<Notes.txt>"));
            phone.Tap("Board Packets");
            Assert.Contains("<image: arrowup.png>", _app.Screen);
            phone.Tap("March Packet.pdf");

            Assert.Equal("== BoardDocumentsPage ==", _app.PageTitle);
            Assert.Contains("<March Packet.pdf>", _app.Screen);
            Assert.Contains("<Landscaping Contract.pdf>", _app.Screen);
            var uploaded = _app.Data.BoardDocuments.Single(d => d.Path == "/Contracts/March Packet.pdf");
            Assert.Equal("%PDF-1.4 March board packet", Encoding.UTF8.GetString(uploaded.Data));
            // ModifiedBy is set to the signed-in user's name.
            Assert.Equal("Robert Lee", uploaded.ModifiedBy);
            // Back in the folder after the upload, the back key still goes up.
            Assert.True(NavigationManager.HasCustomBackLogic);
        }
        finally
        {
            lock (_app.Data.Lock)
                _app.Data.BoardDocuments.RemoveAll(d => d.Path == "/Contracts/March Packet.pdf");
        }
    }

    [Fact]
    public void BoardDocuments_DropboxFileThatCannotBeRead_GivesAnAlertAndUploadsNothing()
    {
        var phone = _app.Open("Board Documents", "Willow Creek", BoardMember, BoardMemberPassword);
        phone.Tap("Contracts");
        phone.Tap("dropbox.png");
        DropboxEntryRecord notes;
        lock (_app.Data.Lock)
        {
            // Notes.txt is removed only after the Dropbox listing has loaded, so the tap fails to
            // download it.
            notes = _app.Data.CloudStorage.Dropbox.Single(e => e.Path == "/Notes.txt");
            _app.Data.CloudStorage.Dropbox.Remove(notes);
        }
        try
        {
            phone.Tap("Notes.txt");

            Assert.Contains("Error loading file from DropBox, please try again", _app.Screen);
            phone.Tap("OK");
            Assert.Equal("== FilesPage ==", _app.PageTitle);
            // The failed download must add no document to the server.
            Assert.DoesNotContain(_app.Data.BoardDocuments, d => d.Path.EndsWith("Notes.txt"));
            // Back from the Dropbox browser returns to the Contracts folder, where no Notes.txt
            // appears.
            Assert.True(phone.Back());
            Assert.Equal("== BoardDocumentsPage ==", _app.PageTitle);
            Assert.DoesNotContain("Notes.txt", _app.Screen);
            // The back key still goes up to the parent folder.
            Assert.True(phone.Back());
            Assert.Contains("<Minutes>", _app.Screen);
        }
        finally
        {
            // Puts Notes.txt back for other tests that browse Dropbox.
            lock (_app.Data.Lock)
                _app.Data.CloudStorage.Dropbox.Add(notes);
        }
    }
}
