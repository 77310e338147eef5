/*
 * Checks the Account tiles through the shared phone: each test signs in fresh, taps a tile or menu
 * entry, and compares the rendered screen and the server's data lists with the seeded records.
 * Homeowner can pick Cedar Ridge as well as Willow Creek, and several tests pick Cedar Ridge to
 * reach the branch where a feature or record is absent. Tests that write server data (eStatement
 * settings, architectural requests, an added feature) undo it in finally so that later tests in
 * the shared collection see the seed. Launches outside the app are checked through phone.Opened or
 * the console.
 */
using PelraNor.Server;
using Xunit;
using static PelraNor.Tests.AppFixture;

namespace PelraNor.Tests;

/// <summary>
/// The Account tiles: amount due, open compliance, architectural requests, eStatements, invoices
/// and the membership card.
/// </summary>
[Collection("app")]
public class AccountTilesTests
{
    readonly AppFixture _app;

    public AccountTilesTests(AppFixture app)
    {
        _app = app;
    }

    [Fact]
    public void MembershipCard_ShowsTheNameAndBarcode_AndAddToWalletStartsGooglePay()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        // Tap returns whether a control with that text was found, so a missing tile fails here.
        Assert.True(phone.Tap("Membership Card"));

        var screen = _app.Screen;
        Assert.StartsWith("== MembershipCardPage ==", screen);
        Assert.Contains("Jane Carter", screen);
        Assert.Contains("104217", screen);
        // The barcode is drawn with block characters in the rendered screen.
        Assert.Contains("█", screen);

        // The wallet launch is printed to the console as a "would start" line, so Console.Out is
        // swapped for a StringWriter to capture it. The finally restores the original writer so
        // output from later tests is not lost.
        var printed = new StringWriter();
        var console = Console.Out;
        Console.SetOut(printed);
        try
        {
            Assert.True(phone.Tap("wallet.png"));
        }
        finally
        {
            Console.SetOut(console);
        }
        // The pattern accepts any port because the server listens on a free loopback port chosen
        // at start.
        Assert.Matches(@"would start: android\.intent\.action\.VIEW http://127\.0\.0\.1:\d+/wallet/save/\S+ flags NewTask", printed.ToString());
    }

    [Fact]
    public void MembershipCard_NoCard_OffersContactThenGoesBack()
    {
        var phone = _app.SignIn(BoardMember, BoardMemberPassword);

        phone.Tap("Membership Card");

        // The board member has no card, so the page offers Contact, which opens a support mail
        // that names account 500100102 and then returns to the landing page.
        Assert.Contains("there is no Membership Card for you", _app.Screen);
        phone.Tap("Contact");
        Assert.Contains(phone.Opened, opened => opened.StartsWith("mail to support@membership.example: Account #500100102"));
        Assert.StartsWith("== LandingPage ==", _app.Screen);
    }

    [Fact]
    public void eStatements_SavingEmailDelivery_UpdatesTheContact_WritesTheNote_AndNotifies()
    {
        // Holds the seeded owner contact so the finally block can reset its Email and SendMail in
        // place.
        var contact = _app.Data.OwnerContacts.First(c => c.ContactID == "88101");
        var notesBefore = _app.Data.ResidentNotes.Count;
        var notificationsBefore = _app.Data.EstatementsNotifications.Count;
        try
        {
            var phone = _app.SignIn(Homeowner, HomeownerPassword);
            phone.Tap("eStatements");
            Assert.StartsWith("== eStatementsPage ==", _app.Screen);
            Assert.Contains("pick Statement delivery = Paper statement", _app.Screen);
            Assert.Contains("[Email Address] homeowner@example.com", _app.Screen);

            phone.Pick("Statement delivery", "Electronic statement");
            phone.Fill("Email Address", "jane.carter@example.com");
            phone.Tap("Save");

            Assert.Contains("Your statements will be sent by e-mail.", _app.Screen);
            phone.Tap("OK");
            Assert.StartsWith("== LandingPage ==", _app.Screen);
            Assert.Equal(("jane.carter@example.com", "Yes"), (contact.Email, contact.SendMail));
            // Indexing at the count taken before the test selects the first note written during
            // this test, not any earlier one.
            var note = _app.Data.ResidentNotes[notesBefore];
            Assert.Equal("Property: Email, Email Only", note["Type"]);
            Assert.Equal("Estatement: Jane Carter changed 'Email' from 'homeowner@example.com' to 'jane.carter@example.com' and 'Email Only' from 'No' to 'Yes' via GALVARA All Access/Estatements.", note["Memo"]);
            var sent = _app.Data.EstatementsNotifications[notificationsBefore];
            // The notification carries both states, so Previous holds No and New holds Yes for
            // resident 500100101.
            Assert.Equal((500100101L, "No", "Yes"), (sent.New.ResidentKey, sent.Previous.StatementViaEmail, sent.New.StatementViaEmail));
        }
        finally
        {
            contact.Email = Homeowner;
            contact.SendMail = "No";
        }
    }

    [Fact]
    public void eStatements_WithoutAnEmail_IsRefused()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);
        phone.Tap("eStatements");

        phone.Pick("Statement delivery", "Electronic statement");
        phone.Fill("Email Address", "");
        phone.Tap("Save");

        Assert.Contains("Please fill in the required fields.", _app.Screen);
        phone.Tap("OK");
        Assert.StartsWith("== eStatementsPage ==", _app.Screen);
        // The refused save leaves the contact's SendMail at No.
        Assert.Equal("No", _app.Data.OwnerContacts.First(c => c.ContactID == "88101").SendMail);

        // In Cedar Ridge no statement delivery is found: Willow Creek's contact is not saved there.
        var feature = new FeatureRecord { Id = 990, CommunityId = 2, Feature = "eStatements", IsActive = true, FeatureId = 4 };
        // Cedar Ridge gets the eStatements feature only for this test, under Data.Lock; the
        // finally removes it so other tests see Cedar Ridge without it.
        lock (_app.Data.Lock)
            _app.Data.Features.Add(feature);
        try
        {
            phone.Pick("", "Cedar Ridge");
            phone.Pick("Statement delivery", "Electronic statement");
            phone.Fill("Email Address", Homeowner);
            phone.Tap("Save");
            Assert.Contains("No data was found for your account.", _app.Screen);
        }
        finally
        {
            lock (_app.Data.Lock)
                _app.Data.Features.Remove(feature);
        }
    }

    [Fact]
    public void AmountDue_ShowsEachAccountsBalanceAndCharges_AndPayOpensThePortal()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        Assert.True(phone.Tap("Amount Due"));

        var screen = _app.Screen;
        Assert.StartsWith("== PayPage ==", screen);
        Assert.Contains("pick Account = Assessments  (Assessments | Violations)", screen);
        // The label and the amount render on separate lines; the balance is the sum of the charges
        // below it: 225.50 + 20.00 = 245.50.
        Assert.Contains("Balance\n$245.50", screen);
        Assert.Contains("- Quarterly assessment | $225.50", screen);
        Assert.Contains("- Late fee | $20.00", screen);

        // Switching the account reloads both balance and charges: Violations shows only its 75.00
        // fine and none of the Assessments charges.
        phone.Pick("Account", "Violations");
        Assert.Contains("Balance\n$75.00", _app.Screen);
        Assert.Contains("- Fine: trash cans in view | $75.00", _app.Screen);
        Assert.DoesNotContain("Late fee", _app.Screen);

        phone.Tap("Pay");
        // Pay opens the community's payment address outside the app, so it appears as the last
        // Opened entry.
        Assert.Equal("https://payments.example/willow-creek", phone.Opened.Last());

        // Cedar Ridge has no Amount Due: choosing it goes back to the landing page.
        phone.Pick("", "Cedar Ridge");
        Assert.StartsWith("== LandingPage ==", _app.Screen);
    }

    [Fact]
    public void OpenCompliance_ListsTheStepsOfOpenItems_AndOpensTheAttachedImage()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        Assert.True(phone.Tap("Open Compliance"));

        var screen = _app.Screen;
        Assert.StartsWith("== ViolationsPage ==", screen);
        // Each step is one row: step name, date, amount, address and description.
        Assert.Contains("- Courtesy letter | 10/02/2026 | $0.00 | 112 Willow Creek Dr, Unit 4 | Trash cans visible from the street", screen);
        Assert.Contains("- Fine notice | 11/05/2026 | $75.00", screen);
        // The closed item is not listed.
        Assert.DoesNotContain("Lawn not mowed", screen);

        // Tapping a step writes its attached image to a file and opens it.
        phone.Tap("Courtesy letter");
        Assert.EndsWith("trashcans.png", phone.Opened.Last());
        var image = _app.Data.Compliance.First(c => c.ComplianceKey == 301).Steps[0].ImageBase64;
        // Opened entries for files start with "file ", which is cut off to get the path; the saved
        // bytes must equal the base64 image of step 0 of compliance 301.
        Assert.Equal(Convert.FromBase64String(image), File.ReadAllBytes(phone.Opened.Last()["file ".Length..]));
    }

    [Fact]
    public void Invoices_FromTheMenu_AreGroupedByStatus_AndAGroupExpandsOnTap()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        phone.Menu();
        Assert.True(phone.Tap("Invoices"));

        var screen = _app.Screen;
        Assert.StartsWith("== InvoicesPage ==", screen);
        // Groups start collapsed, so only the status headers appear until one is tapped.
        Assert.Contains("- Open\n", screen);
        Assert.Contains("- Paid", screen);
        Assert.DoesNotContain("INV-2041", screen);
        // Another community's invoice is not the resident's here.
        Assert.DoesNotContain("CR-0311", screen);

        // The first tap expands Open and shows only its invoices, not INV-1987; the second tap on
        // the same header collapses it again.
        phone.Tap("Open");
        Assert.Contains("INV-2041 | 10/01/2026 | Q4 assessment | $225.50", _app.Screen);
        Assert.DoesNotContain("INV-1987", _app.Screen);

        phone.Tap("Open");
        Assert.DoesNotContain("INV-2041", _app.Screen);
    }

    [Fact]
    public void ArchitecturalRequests_ListTheResidentsRequests_ThatExpandToTheirDetailsAndNotes()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        Assert.True(phone.Tap("Architectural Requests"));

        var screen = _app.Screen;
        Assert.StartsWith("== ArchitecturalRequestsPage ==", screen);
        // Request rows show number, date and status; the details line with "Requested by" appears
        // only after the row is tapped.
        Assert.Contains("<New Request>", screen);
        Assert.Contains("1041 | 08/14/2026 | Approved", screen);
        Assert.DoesNotContain("Requested by", screen);

        phone.Tap("1041");
        Assert.Contains("Replace back fence | Requested by: Jane Carter | Location: 112 Willow Creek Dr, Unit 4 | Approved: 09/01/2026 | Conditions: Stain must match the neighbours' fence | 08/20/2026 | Committee asked for the stain colour", _app.Screen);

        // Without CreateArchitecturalRequestFeature there is no new request.
        phone.Pick("", "Cedar Ridge");
        Assert.DoesNotContain("<New Request>", _app.Screen);
        Assert.DoesNotContain("1041", _app.Screen);
    }

    [Fact]
    public void NewArchitecturalRequest_NeedsTheConfirmation_IsSent_AndListedAfterwards()
    {
        // Requests added by this test are appended after this count, which the finally block uses
        // to remove them.
        var count = _app.Data.ArchitecturalRequests.Count;
        try
        {
            var phone = _app.SignIn(Homeowner, HomeownerPassword);
            phone.Tap("Architectural Requests");
            phone.Tap("New Request");
            Assert.StartsWith("== NewRequestPage ==", _app.Screen);
            // The daytime phone comes pre-filled from the account.
            Assert.Contains("[Daytime Phone] 512-555-0141", _app.Screen);

            phone.Fill("Request Type", "New patio");
            phone.Fill("Materials", "Pavers");
            phone.Tap("Submit");
            Assert.Contains("Please fill in all required fields.", _app.Screen);
            phone.Tap("OK");
            Assert.Equal(count, _app.Data.ArchitecturalRequests.Count);

            // Toggle(3) sets the confirmation switch that Submit requires, as the refused first
            // submit shows.
            phone.Toggle(3);
            _app.PickFile("patio.pdf", "%PDF-1.4 patio plan"u8.ToArray());
            // Tapping this image button makes the app pick a file, which returns the patio.pdf
            // just staged by PickFile.
            phone.Tap("imageplus.png #3");
            phone.Tap("Submit");
            Assert.Contains("Your architectural request has been submitted.", _app.Screen);
            phone.Tap("OK");

            var sent = _app.Data.ArchitecturalRequests.Last();
            // The server joins Request Type and Materials with "; " into the description.
            Assert.Equal(("New patio; Pavers", "Submitted"), (sent.Description, sent.Status));
            Assert.Equal(new[] { "patio.pdf" }, sent.Files);
            Assert.StartsWith("== ArchitecturalRequestsPage ==", _app.Screen);
            // The new request is listed under today's date in MM/dd/yyyy form.
            Assert.Contains($"{sent.RequestNo} | {DateTime.Today:MM/dd/yyyy} | Submitted", _app.Screen);
        }
        finally
        {
            _app.Data.ArchitecturalRequests.RemoveRange(count, _app.Data.ArchitecturalRequests.Count - count);
        }
    }
}
