/*
 * Drives the app's form pages through a simulated phone and checks two things: the alerts and
 * values on screen, and the form records that the in-process server stores. Every test except the
 * contact-info one runs inside KeepForms. KeepForms notes how many forms the shared data holds,
 * hands the test a getter for the forms added since, and trims the list back to that length
 * afterwards. Attachments are staged with PickFile before an add image is tapped, and Png supplies
 * a real image wherever one is decoded or rotated.
 */
using PelraNor.Data;
using PelraNor.Server;
using SkiaSharp;
using Xunit;
using static PelraNor.Tests.AppFixture;

namespace PelraNor.Tests;

/// <summary>
/// The forms: compliance concern, maintenance request and their history, contact info change, fee
/// waiver, entry access request, and the attachments of the first two.
/// </summary>
[Collection("app")]
public class FormsTests
{
    /// <summary>
    /// One fixture instance, handed in by xUnit for the "app" collection. It is shared with the
    /// other test classes in that collection, which is why each test puts server data back as it
    /// found it.
    /// </summary>
    readonly AppFixture _app;

    /// <summary>
    /// Receives the collection's shared fixture; nothing else is set up per test.
    /// </summary>
    public FormsTests(AppFixture app)
    {
        _app = app;
    }


    /// <summary>
    /// Builds a solid-red bitmap of the given size and encodes it as PNG bytes. A 40×20 image is
    /// used so that a quarter turn can be detected later as a 20×40 one.
    /// </summary>
    static byte[] Png(int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.Red);
        return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    /// <summary>Runs the test, then drops the forms it sent from the server.</summary>
    void KeepForms(Action<Func<List<FormRecord>>> test)
    {
        // The starting count is read under the same Data.Lock that every other access here takes.
        int before;
        lock (_app.Data.Lock)
            before = _app.Data.Forms.Count;
        try
        {
            // The getter copies the forms past the starting index each time it is called, so it
            // only sees forms appended after the test began. For example, with 5 forms before and
            // 6 now, it returns the one new form.
            test(() => { lock (_app.Data.Lock) return _app.Data.Forms.Skip(before).ToList(); });
        }
        finally
        {
            // This runs in finally, so the new forms are removed even when an assertion fails.
            // With 5 before and 7 now, it removes 2 forms starting at index 5.
            lock (_app.Data.Lock)
                _app.Data.Forms.RemoveRange(before, _app.Data.Forms.Count - before);
        }
    }


    /// <summary>
    /// Submits a concern with one picked file and one camera photo, then follows the thank-you
    /// alert, the rate prompt and the return to the landing page. Finally it checks the stored
    /// fields and attachments.
    /// </summary>
    [Fact]
    public void ComplianceConcern_SubmitWithFileAndCameraPhoto_IsStored_ThenRatePromptAndLanding() => KeepForms(sent =>
    {
        // Phone and e-mail are checked before anything is typed, because they come from the
        // signed-in resident's directory profile.
        var phone = _app.Open("Compliance Concern");
        Assert.Equal("== ComplianceConcernPage ==", _app.PageTitle);
        // Prefilled from the resident directory profile.
        Assert.Contains("[Daytime Phone] 512-555-0141", _app.Screen);
        Assert.Contains("[Email Address] jane.carter@example.com", _app.Screen);

        phone.Fill("Non-Compliance Address", "118 Willow Creek Dr");
        phone.Fill("Non-Compliance City", "Austin");
        phone.Fill("Nature of Compliance Concern", "Trash cans left at the curb");
        // The staged PDF bytes are attached by the next tap on the add-file image.
        _app.PickFile("notice.pdf", "%PDF-1.4 notice"u8.ToArray());
        phone.Tap("imageplus.png");
        // The second staged file goes through the camera image instead. Both routes end up in the
        // same attachment list, in tap order.
        _app.PickFile("camera.jpg", Png(40, 20));
        phone.Tap("imagecamera.png");
        Assert.Contains("notice.pdf", _app.Screen);
        Assert.Contains("camera.jpg", _app.Screen);

        phone.Tap("Submit");
        Assert.Contains("Your compliance concern has been submitted.", _app.Screen);
        phone.Tap("OK");
        Assert.Contains("Enjoying the app?", _app.Screen);
        phone.Tap("Not Now");
        Assert.Equal("== LandingPage ==", _app.PageTitle);

        // Assert.Single also proves the submission produced exactly one stored form.
        var form = Assert.Single(sent()).Form;
        Assert.Equal("118 Willow Creek Dr", (string)form["NonComplianceAddress"]);
        Assert.Equal("Austin", (string)form["NonComplianceCity"]);
        Assert.Equal("512-555-0141", (string)form["DaytimePhone"]);
        var attachments = form["Attachments"].AsArray();
        Assert.Equal(new[] { "notice.pdf", "camera.jpg" }, attachments.Select(a => (string)a["Name"]));
        // Attachment data is stored as Base64 of the raw bytes, so decoding it gives back the
        // exact staged content.
        Assert.Equal("%PDF-1.4 notice", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String((string)attachments[0]["Data"])));
    });

    /// <summary>
    /// The three refusals are checked in turn. Each step corrects the previous fault before
    /// introducing the next one, so each alert can only come from the one bad field.
    /// </summary>
    [Fact]
    public void ComplianceConcern_BadPhoneBadEmailOrMissingField_IsRefusedWithItsAlert() => KeepForms(sent =>
    {
        var phone = _app.Open("Compliance Concern");
        phone.Fill("Non-Compliance Address", "118 Willow Creek Dr");
        phone.Fill("Nature of Compliance Concern", "Overgrown lawn");

        // Six digits are too short for a phone number, so this is refused.
        phone.Fill("Daytime Phone", "512555");
        phone.Tap("Submit");
        Assert.Contains("Please enter a valid phone number", _app.Screen);
        phone.Tap("OK");

        phone.Fill("Daytime Phone", "5125550141");
        phone.Fill("Email Address", "jane.carter@");
        phone.Tap("Submit");
        Assert.Contains("Please enter a valid email address.", _app.Screen);
        phone.Tap("OK");

        phone.Fill("Email Address", "jane.carter@example.com");
        // Clearing a required field after everything else is valid triggers the required-fields
        // alert.
        phone.Fill("Non-Compliance Address", "");
        phone.Tap("Submit");
        Assert.Contains("Please fill in all required fields.", _app.Screen);
        phone.Tap("OK");

        // After all three refusals the page is still the concern form and no form reached the
        // server.
        Assert.Equal("== ComplianceConcernPage ==", _app.PageTitle);
        Assert.Empty(sent());
    });

    /// <summary>
    /// Picking the other community switches the page to the variant with the intro text and a
    /// history. Switching back removes the intro again on the same page.
    /// </summary>
    [Fact]
    public void ComplianceConcern_SharePointVariant_NeedsTheAgreement_AndHistoryListsTheConcerns() => KeepForms(sent =>
    {
        var phone = _app.Open("Compliance Concern");
        // The e-mail variant of the form stays; the SharePoint one adds the intro and History.
        Assert.Equal("== ComplianceConcernPage ==", _app.PageTitle);
        Assert.DoesNotContain("Report a property in the community", _app.Screen);
        phone.Pick("", "Cedar Ridge");
        Assert.Contains("Report a property in the community", _app.Screen);
        phone.Pick("", "Willow Creek");
        Assert.Equal("== ComplianceConcernPage ==", _app.PageTitle);
        Assert.DoesNotContain("Report a property in the community", _app.Screen);
        phone.Pick("", "Cedar Ridge");
        phone.Fill("Non-Compliance Address", "22 Cedar Ridge Ln");
        phone.Fill("Nature of Compliance Concern", "Roof tarp for months");

        // Without the agreement switched on, the variant refuses the submission as incomplete.
        phone.Tap("Submit");
        Assert.Contains("Please fill in all required fields.", _app.Screen);
        phone.Tap("OK");
        // Toggle 1 is the agreement; with it on, the same submission goes through.
        phone.Toggle(1);
        phone.Tap("Submit");
        phone.Tap("OK");
        phone.Tap("Not Now");
        Assert.Single(sent());

        // From the landing page, the concern tile now leads to the variant's History page.
        phone.Tap("Compliance Concern");
        phone.Tap("History");
        var screen = _app.Screen;
        Assert.Equal("== ConcernTrackingPage ==", _app.PageTitle);
        // The concern just sent is listed above the one already in the seed data.
        Assert.True(screen.IndexOf("Roof tarp for months") < screen.IndexOf("Boat trailer parked on the street"));
        Assert.Contains("09/14/2026", screen);
        // This text does appear in the maintenance history, so its absence shows that this page
        // lists concerns only.
        Assert.DoesNotContain("Pool gate latch", screen);
    });

    /// <summary>
    /// Covers the maintenance form in the second community: the phone link, a submission, and the
    /// history page.
    /// </summary>
    [Fact]
    public void MaintenanceRequest_Submit_IsListedInHistory_AndThePhoneNumberDials() => KeepForms(sent =>
    {
        var phone = _app.Open("Maintenance Request", "Cedar Ridge");
        Assert.Equal("== MaintenanceRequestPage ==", _app.PageTitle);

        // Tapping the printed number opens a tel: link with the dashes removed.
        phone.Tap("800-555-0199");
        Assert.Contains("tel:8005550199", phone.Opened);

        phone.Fill("Maintenance Location", "Clubhouse");
        phone.Fill("Maintenance Concern", "Leaking faucet");
        phone.Tap("Submit");
        Assert.Contains("Your maintenance request has been submitted.", _app.Screen);
        phone.Tap("OK");
        phone.Tap("Not Now");
        // The stored form carries the location exactly as typed.
        Assert.Equal("Clubhouse", (string)Assert.Single(sent()).Form["MaintenanceLocation"]);

        phone.Tap("Maintenance Request");
        phone.Tap("History");
        // The maintenance history shows the new request alongside the seeded one.
        Assert.Contains("Leaking faucet", _app.Screen);
        Assert.Contains("Pool gate latch is broken", _app.Screen);
        // OK on the history page returns to the request form, not to the landing page.
        phone.Tap("OK");
        Assert.Equal("== MaintenanceRequestPage ==", _app.PageTitle);
    });

    /// <summary>
    /// Does not use KeepForms, because a contact change is kept in ContactInfos rather than in
    /// Forms.
    /// </summary>
    [Fact]
    public void ContactInfoChange_ShowsWhatIsOnFile_AndASavedChangeIsShownNextTime()
    {
        try
        {
            var phone = _app.Open("Contact Info Change");
            Assert.Contains("[Email Address] homeowner@example.com", _app.Screen);
            Assert.Contains("[Address] 112 Willow Creek Dr, Unit 4", _app.Screen);

            // A phone number typed as ten digits is shown back with dashes the next time the page
            // opens.
            phone.Fill("Cell Phone", "5125550199");
            phone.Fill("Address", "9 Oak Hollow");
            phone.Fill("Zip Code", "78701");
            phone.Tap("Save");
            Assert.Contains("Your contact information has been updated.", _app.Screen);
            phone.Tap("OK");
            Assert.Equal("== LandingPage ==", _app.PageTitle);

            phone.Tap("Contact Info Change");
            Assert.Contains("[Cell Phone] 512-555-0199", _app.Screen);
            Assert.Contains("[Address] 9 Oak Hollow", _app.Screen);
            Assert.Contains("[Zip Code] 78701", _app.Screen);
            // City was not edited, so it keeps the value that was already on file.
            Assert.Contains("[City] Austin", _app.Screen);
        }
        finally
        {
            // Clearing ContactInfos in finally means later tests see only the on-file values
            // again.
            lock (_app.Data.Lock)
                _app.Data.ContactInfos.Clear();
        }
    }

    /// <summary>
    /// The second submission at the end checks that the rate prompt appears only after the first.
    /// </summary>
    [Fact]
    public void FeeWaiver_Submit_IsStored_ThenRatePromptAndLanding() => KeepForms(sent =>
    {
        var phone = _app.Open("Fee Waiver");
        phone.Pick("Fee Type", "Late Fee");
        phone.Fill("Amount", "25.00");
        phone.Fill("Reason for Request", "Paid on time, the bank was late");

        phone.Tap("Submit");
        Assert.Contains("Your fee waiver request has been submitted.", _app.Screen);
        phone.Tap("OK");
        Assert.Contains("Enjoying the app?", _app.Screen);
        phone.Tap("Not Now");
        Assert.Equal("== LandingPage ==", _app.PageTitle);

        var form = Assert.Single(sent()).Form;
        Assert.Equal("Late Fee", (string)form["FeeType"]);
        Assert.Equal("25.00", (string)form["Amount"]);
        // No e-mail was typed, so this value comes from the profile prefill.
        Assert.Equal("jane.carter@example.com", (string)form["EmailAddress"]);

        // The rate prompt is asked once.
        phone.Tap("Fee Waiver");
        phone.Pick("Fee Type", "Lien Fee");
        phone.Fill("Amount", "10.00");
        phone.Fill("Reason for Request", "Lien released");
        phone.Tap("Submit");
        // This time the OK goes straight to the landing page, because the rate prompt is not shown
        // again.
        phone.Tap("OK");
        Assert.Equal("== LandingPage ==", _app.PageTitle);
    });

    [Fact]
    public void FeeWaiver_MissingFieldOrBadEmail_IsRefusedWithItsAlert() => KeepForms(sent =>
    {
        var phone = _app.Open("Fee Waiver");
        phone.Pick("Fee Type", "Demand Fee");
        // Three decimal places are not accepted. The field stays showing its label and the typed
        // value is dropped.
        phone.Fill("Amount", "12.345");
        Assert.Contains("[Amount]", _app.Screen);
        Assert.DoesNotContain("12.345", _app.Screen);

        // With two decimals the amount is accepted. The reason is still empty, though, so the
        // required-fields alert comes first.
        phone.Fill("Amount", "12.50");
        phone.Tap("Submit");
        Assert.Contains("Please fill in all required fields.", _app.Screen);
        phone.Tap("OK");

        phone.Fill("Reason for Request", "First notice never came");
        // The missing "@" is what triggers the e-mail alert once every field is filled.
        phone.Fill("Email Address", "jane at example.com");
        phone.Tap("Submit");
        Assert.Contains("Please enter a valid email address.", _app.Screen);
        phone.Tap("OK");
        Assert.Empty(sent());
    });

    /// <summary>
    /// The entry access form stores its own dates rather than ones typed by the user.
    /// </summary>
    [Fact]
    public void EntryAccessRequest_Submit_IsStoredWithTodayAndTheEndOfTomorrow() => KeepForms(sent =>
    {
        var phone = _app.Open("Entry Access Request", "Cedar Ridge");
        Assert.Equal("== EntryAccessRequestPage ==", _app.PageTitle);
        Assert.Contains("[Daytime Phone] 512-555-0241", _app.Screen);
        phone.Pick("Entry Access Item Requested", "Gate Remote");

        // Nine digits are refused just like the six in the concern test.
        phone.Fill("Daytime Phone", "512555024");
        phone.Tap("Submit");
        Assert.Contains("Please enter a valid phone number", _app.Screen);
        phone.Tap("OK");
        Assert.Empty(sent());

        phone.Fill("Daytime Phone", "5125550241");
        phone.Tap("Submit");
        Assert.Contains("Your entry access request has been submitted.", _app.Screen);
        // This alert is dismissed with Close rather than OK.
        phone.Tap("Close");
        phone.Tap("Not Now");
        Assert.Equal("== LandingPage ==", _app.PageTitle);

        var form = Assert.Single(sent()).Form;
        Assert.Equal("Gate Remote", (string)form["SelectedEntryAccessitem"]);
        Assert.Equal(DateTime.Today, (DateTime)form["StartDate"]);
        // One day plus 1439 minutes is one minute short of two days. So if today is midnight of
        // day D, the due date is 23:59 on day D+1.
        Assert.Equal(DateTime.Today.AddDays(1).AddMinutes(1439), (DateTime)form["DueDate"]);
    });

    /// <summary>
    /// Goes through the attachment actions: opening a PDF externally, rotating an image in preview,
    /// viewing it full screen, and removing a row.
    /// </summary>
    [Fact]
    public void Attachments_OpenPdf_PreviewRotateKeepsTheRotation_FullScreen_Remove() => KeepForms(sent =>
    {
        var phone = _app.Open("Compliance Concern");
        phone.Fill("Non-Compliance Address", "118 Willow Creek Dr");
        phone.Fill("Nature of Compliance Concern", "Fence painted purple");
        _app.PickFile("letter.pdf", "%PDF-1.4 letter"u8.ToArray());
        phone.Tap("imageplus.png");
        _app.PickFile("fence.png", Png(40, 20));
        phone.Tap("imageplus.png");

        phone.Tap("letter.pdf");
        // A PDF is handed to the device as "file <path>", not previewed inside the app.
        Assert.Contains(phone.Opened, o => o.StartsWith("file ") && o.EndsWith("letter.pdf"));

        phone.Tap("fence.png");
        Assert.Equal("== ImagePreviewPage ==", _app.PageTitle);
        // Rotate clockwise. Tapping the image then opens the full-screen page, and its close image
        // returns to the preview.
        phone.Tap("rotateclock.png");
        phone.Tap("image");
        Assert.Equal("== DisplayImagePage ==", _app.PageTitle);
        phone.Tap("close.png");
        Assert.Equal("== ImagePreviewPage ==", _app.PageTitle);
        // OK on the preview keeps the rotation on the attachment, which the decoded size below
        // confirms.
        phone.Tap("OK");
        Assert.Equal("== ComplianceConcernPage ==", _app.PageTitle);

        // The first row's remove button: the pdf goes.
        phone.Tap("close.png");
        // Only the PDF's name is checked, so the image row remains and is submitted alone.
        Assert.DoesNotContain("letter.pdf", _app.Screen);
        phone.Tap("Submit");
        phone.Tap("OK");
        phone.Tap("Not Now");

        var attachment = Assert.Single(Assert.Single(sent()).Form["Attachments"].AsArray());
        using var rotated = SKBitmap.Decode(Convert.FromBase64String((string)attachment["Data"]));
        // The 40×20 image rotated a quarter turn decodes as 20 wide and 40 high.
        Assert.Equal((20, 40), (rotated.Width, rotated.Height));
    });

    /// <summary>
    /// Each refusal must add no row. Rows are counted by their close.png remove images.
    /// </summary>
    [Fact]
    public void Attachments_CancelWrongTypeTooLargeAndTooMany_AddNothing() => KeepForms(sent =>
    {
        var phone = _app.Open("Compliance Concern");
        // The .docx extension is not in the allowed list.
        _app.PickFile("minutes.docx", new byte[] { 1, 2, 3 });
        phone.Tap("imageplus.png");
        Assert.Contains("Only txt, jpg, jpeg, png and pdf files can be attached.", _app.Screen);
        phone.Tap("OK");

        // 8,000,001 zero bytes is one byte over 8,000,000, which is enough to be refused as too
        // large.
        _app.PickFile("scan.pdf", new byte[8_000_001]);
        phone.Tap("imageplus.png");
        Assert.Contains("The file is larger than 8 MB", _app.Screen);
        phone.Tap("OK");

        // A null picked file stands for the user cancelling the picker.
        phone.PickedFile = null;
        phone.Tap("imageplus.png");
        Assert.Contains("No files selected.", _app.Screen);
        phone.Tap("OK");
        // No remove image on screen means no attachment row was added by the three refused picks.
        Assert.DoesNotContain("<image: close.png>", _app.Screen);

        // Attaches small text files until the count equals the limit.
        for (int i = 0; i < Constants.MaxAttachedFilesCount; i++)
        {
            _app.PickFile("note" + i + ".txt", new byte[] { 65 });
            phone.Tap("imageplus.png");
        }
        // One more tap past the limit is refused before anything is added.
        phone.Tap("imageplus.png");
        Assert.Contains("The maximum number of attached files has been reached.", _app.Screen);
        phone.Tap("OK");

        Assert.DoesNotContain("note10", _app.Screen);
        // Each attached row shows one close.png line, so counting those lines counts the
        // attachments.
        Assert.Equal(Constants.MaxAttachedFilesCount, _app.Screen.Split('\n').Count(l => l == "<image: close.png>"));
        Assert.Empty(sent());
    });
}
