/*
 * Drives the app end to end through the shared AppFixture phone against the in-process server,
 * covering registration by e-mail or account number, the registration and reset links, password
 * change, fingerprint sign-in, account removal, notifications and feedback. Each test starts the
 * app anew with FreshStart, SignIn or Open, then taps, fills and picks controls by their visible
 * text. It asserts on the rendered screen text, on PageTitle (the screen's first line) and on the
 * server's ServerData lists such as Outbox, Users and Feedback. All tests in the "app" collection
 * share one server data set, so tests that change records put them back in finally blocks. Offline
 * points the app at a closed port so that a step fails as it would with no network.
 */
using PelraNor.Data;
using PelraNor.Device;
using PelraNor.Server;
using Xunit;
using static PelraNor.Tests.AppFixture;

namespace PelraNor.Tests;

/// <summary>
/// Registration, the e-mailed links, password reset and change, fingerprint sign-in, account
/// removal, notifications and feedback.
/// </summary>
[Collection("app")]
public class AccountTests
{
    /// <summary>
    /// The collection fixture that xUnit injects for the "app" collection; its single phone and
    /// server data are shared by every test class in that collection, so anything a test leaves
    /// behind is seen by the tests that run after it.
    /// </summary>
    readonly AppFixture _app;

    public AccountTests(AppFixture app)
    {
        _app = app;
    }

    /// <summary>Drops a user the test registered, so the contact can register again.</summary>
    void RemoveUser(string email)
    {
        // Edits to the shared lists happen under Data.Lock. The ids are collected first so that
        // matching users and their memberships are removed together; an address with no user
        // removes nothing.
        lock (_app.Data.Lock)
        {
            var ids = _app.Data.Users.Where(u => u.Email == email).Select(u => u.Id).ToList();
            _app.Data.Users.RemoveAll(u => ids.Contains(u.Id));
            _app.Data.Memberships.RemoveAll(m => ids.Contains(m.UserId));
        }
    }

    /// <summary>
    /// Restores a seeded password in place after a test has changed it. First throws if no user has
    /// the address, so this only suits accounts that exist.
    /// </summary>
    void SetPassword(string email, string password)
    {
        lock (_app.Data.Lock)
            _app.Data.Users.First(u => u.Email == email).Password = password;
    }

    /// <summary>
    /// Clears saved preferences and restarts, then taps Register. The title assert makes a changed
    /// start page fail at this step rather than at a later Fill.
    /// </summary>
    Phone OpenRegistration()
    {
        var phone = _app.FreshStart();
        phone.Tap("Register");
        Assert.Equal("== RegistrationPage ==", _app.PageTitle);
        return phone;
    }


    [Fact]
    public void Register_KnownEmail_MailsACompletionLink()
    {
        // This address gets a completion link straight away, unlike tom.baker below, which is
        // asked for an account number. Toggle(1) ticks the agreement switch, which NEXT requires.
        var phone = OpenRegistration();
        phone.Fill("Email", "maria.gomez@example.com");
        phone.Toggle(1);
        phone.Tap("NEXT");

        Assert.Contains("We have sent an email to maria.gomez@example.com", _app.Screen);
        // The link is read from the server's Outbox, so the mail can be checked without a mail
        // server; only the scheme and the "register?code=" prefix are fixed.
        Assert.StartsWith("pelranor://register?code=", _app.Data.LastMessageTo("maria.gomez@example.com").Link);
        phone.Tap("OK");
        Assert.Equal("== LoginPage ==", _app.PageTitle);
    }

    [Fact]
    public void Register_MalformedEmailOrUncheckedAgreement_IsRefused_AndARegisteredEmailIsTurnedAway()
    {
        var phone = OpenRegistration();
        // The Outbox count taken before the three attempts is compared at the end to show that no
        // refused attempt sent any mail.
        var sent = _app.Data.Outbox.Count;

        phone.Fill("Email", "maria.gomez@example");
        phone.Toggle(1);
        phone.Tap("NEXT");
        Assert.Contains("Please enter a valid email address.", _app.Screen);
        phone.Tap("OK");

        // The agreement switch is still on from the first try, so this Toggle(1) turns it off and
        // NEXT asks for agreement; the third try turns it on again.
        phone.Fill("Email", "maria.gomez@example.com");
        phone.Toggle(1);
        phone.Tap("NEXT");
        Assert.Contains("Please agree to the Terms of Service", _app.Screen);
        phone.Tap("OK");

        // Homeowner is a seeded account, so the server turns it away as already registered.
        phone.Fill("Email", Homeowner);
        phone.Toggle(1);
        phone.Tap("NEXT");
        Assert.Contains("already registered", _app.Screen);
        Assert.Equal(sent, _app.Data.Outbox.Count);
    }

    [Fact]
    public void Register_TermsAndPrivacy_OpenInTheAppsBrowser()
    {
        var phone = OpenRegistration();
        // Reads the browser page's Uri from its view model through phone.Invoke, the way these
        // tests read view model state, since the screen text does not show the address.
        string Address() => phone.Invoke(() => ((ViewModels.BrowserViewModel)phone.CurrentPage.BindingContext).Uri);

        phone.Tap("Terms of Service");
        Assert.Equal("== BrowserPage ==", _app.PageTitle);
        Assert.Equal(Constants.TermsOfServiceUrl, Address());
        // Back returns to the registration page, so the second link is tapped from there.
        phone.Back();

        phone.Tap("Privacy Policy");
        Assert.Equal(Constants.PrivacyPolicyUrl, Address());
    }

    [Fact]
    public void Register_UnknownEmail_AccountNumberTextedCodeAndNewEmail_MailTheLinkToTheNewEmail()
    {
        var phone = OpenRegistration();
        try
        {
            phone.Fill("Email", "tom.baker@example.com");
            phone.Toggle(1);
            phone.Tap("NEXT");
            // An address the server does not know leads to the account number step instead of a
            // mail.
            Assert.Contains("[Account Number]", _app.Screen);

            // 500100999 matches no account and is refused; 500100104 is resident contact 7005,
            // whose e-mail and phone are shown masked.
            phone.Fill("Account Number", "500100999");
            phone.Tap("NEXT");
            Assert.Contains("We could not find this account number", _app.Screen);
            phone.Tap("OK");

            phone.Fill("Account Number", "500100104");
            phone.Tap("NEXT");
            Assert.Contains("Email: t***@oldmail.example", _app.Screen);
            // Pick with an empty label selects the delivery option by its text and returns whether
            // that option was found.
            Assert.True(phone.Pick("", "Text: ***-***-0144"));
            phone.Tap("CONFIRM");
            Assert.Contains("[Enter Code]", _app.Screen);

            phone.Fill("Enter Code", "000000");
            phone.Tap("Confirm");
            Assert.Contains("The code is not correct", _app.Screen);
            phone.Tap("OK");

            // The right code is the one the server texted to 5125550144, the number masked on
            // screen as ***-***-0144.
            phone.Fill("Enter Code", _app.Data.LastMessageTo("5125550144").Code);
            phone.Tap("Confirm");
            phone.Fill("Email", "tom.baker@example.com");
            phone.Tap("NEXT");

            Assert.Contains("We have sent an email to tom.baker@example.com", _app.Screen);
            Assert.StartsWith("pelranor://register?code=", _app.Data.LastMessageTo("tom.baker@example.com").Link);
        }
        finally
        {
            // Puts contact 7005's e-mail back to its seeded value, so later runs see the same
            // masked t***@oldmail.example whatever this flow changed.
            lock (_app.Data.Lock)
                _app.Data.ResidentContacts.First(c => c.ContactKey == 7005).Email = "tbaker@oldmail.example";
        }
    }

    [Fact]
    public void Register_CustomerService_TakesAPhoneNumber()
    {
        var phone = OpenRegistration();
        phone.Fill("Email", "someone.else@example.com");
        phone.Toggle(1);
        phone.Tap("NEXT");
        phone.Fill("Account Number", "500100104");
        phone.Tap("NEXT");
        phone.Pick("", "Have customer service contact me");
        phone.Tap("CONFIRM");

        // 512-555 is too short to be accepted; the full 512-555-0199 goes through and is passed on
        // in the mail to customer service along with the account number.
        phone.Fill("PHONE NUMBER", "512-555");
        phone.Tap("NEXT");
        Assert.Contains("Please enter a valid phone number.", _app.Screen);
        phone.Tap("OK");
        phone.Fill("PHONE NUMBER", "512-555-0199");
        phone.Tap("NEXT");

        Assert.Contains("Customer service will call you at 512-555-0199", _app.Screen);
        Assert.Contains("500100104 at 512-555-0199", _app.Data.LastMessageTo("customer.service@example.com").Text);
    }

    [Fact]
    public void CompleteRegistration_LinkShowsTheContact_AGoodPasswordRegistersAndSignsIn_ASecondUseIsTurnedAway()
    {
        var phone = OpenRegistration();
        phone.Fill("Email", "maria.gomez@example.com");
        phone.Toggle(1);
        phone.Tap("NEXT");
        // The link is taken before the OK tap so that the same link can be opened twice: once to
        // register and once to check that it is used up.
        var link = _app.Data.LastMessageTo("maria.gomez@example.com").Link;
        phone.Tap("OK");
        try
        {
            phone.Link(link);
            var screen = _app.Screen;
            Assert.StartsWith("== CompleteRegistrationPage ==", screen);
            Assert.Contains("maria.gomez@example.com", screen);
            Assert.Contains("Maria", screen);
            Assert.Contains("Gomez", screen);

            // lowercase1 has no upper-case letter and is refused without creating a user, which
            // the Null check confirms; Welcome12 meets the rule.
            phone.Fill("Password", "lowercase1");
            phone.Fill("Confirm Password", "lowercase1");
            phone.Tap("NEXT");
            Assert.Contains("at least 1 upper case", _app.Screen);
            phone.Tap("OK");
            Assert.Null(_app.Data.FindUserByEmail("maria.gomez@example.com"));

            phone.Fill("Password", "Welcome12");
            phone.Fill("Confirm Password", "Welcome12");
            phone.Tap("NEXT");
            Assert.StartsWith("== LandingPage ==", _app.Screen);
            Assert.Contains("Willow Creek HOA", _app.Screen);

            phone.Link(link);
            Assert.Contains("You have already registered", _app.Screen);
            phone.Tap("OK");
            Assert.Equal("== LoginPage ==", _app.PageTitle);
        }
        finally
        {
            RemoveUser("maria.gomez@example.com");
        }
    }

    [Fact]
    public void ForgotPassword_ResetLinkSetsANewPassword_TheOldOneFails_AndTheLinkIsUsedUp()
    {
        var phone = _app.FreshStart();
        phone.Tap("SIGN IN");
        phone.Fill("Email Address", Homeowner);
        phone.Tap("Forgot Password");
        Assert.Contains("with a link to reset your password", _app.Screen);
        var link = _app.Data.LastMessageTo(Homeowner).Link;
        phone.Tap("OK");
        try
        {
            // Opening the link while offline fails validation but does not use up the link, since
            // the same link opens the reset page right after.
            _app.Offline(() => phone.Link(link));
            Assert.Contains("Password reset link validation failed.", _app.Screen);
            phone.Tap("OK");
            Assert.Equal("== LoginPage ==", _app.PageTitle);

            phone.Link(link);
            Assert.StartsWith("== SetNewPasswordPage ==", _app.Screen);
            Assert.Contains(Homeowner, _app.Screen);
            phone.Fill("Password", "Renewed123");
            phone.Fill("Confirm Password", "Renewed123");
            // An offline NEXT fails and leaves the page in place, so the following online NEXT
            // saves the same entries and signs in.
            _app.Offline(() => phone.Tap("NEXT"));
            Assert.Contains("An error occurred while changing the password.", _app.Screen);
            phone.Tap("OK");
            phone.Tap("NEXT");
            Assert.StartsWith("== LandingPage ==", _app.Screen);

            // SignIn restarts the app fresh, so the old password is tried against the server
            // rather than a kept session.
            _app.SignIn(Homeowner, HomeownerPassword);
            Assert.Contains("Incorrect email or password.", _app.Screen);
            phone.Tap("OK");

            phone.Link(link);
            Assert.Contains("not valid or has already been used", _app.Screen);
            phone.Tap("OK");
            Assert.Equal("== LoginPage ==", _app.PageTitle);
        }
        finally
        {
            // Puts back the Homeowner password that most other tests sign in with.
            SetPassword(Homeowner, HomeownerPassword);
        }
    }

    [Fact]
    public void ForgotPassword_UnknownEmailGetsTheServersMessage_AndAnUnknownLinkLeadsToLoginPage()
    {
        var phone = _app.FreshStart();
        phone.Tap("SIGN IN");
        phone.Fill("Email Address", "nobody@example.com");
        phone.Tap("Forgot Password");
        Assert.Contains("We could not find an account", _app.Screen);
        // LastMessageTo returns null when nothing was sent to that address.
        Assert.Null(_app.Data.LastMessageTo("nobody@example.com"));
        phone.Tap("OK");

        // An unknown code gets the same "already used" message as a spent link.
        phone.Link("pelranor://resetpassword?code=unknown");
        Assert.Contains("not valid or has already been used", _app.Screen);
        phone.Tap("OK");
        Assert.Equal("== LoginPage ==", _app.PageTitle);
    }

    [Fact]
    public void ChangePassword_RefusesAWrongCurrentPasswordAndAMismatch_AndAGoodChangeWorksAtTheNextSignIn()
    {
        var phone = _app.Open("Security", null, BoardMember, BoardMemberPassword);
        try
        {
            Assert.StartsWith("== ChangePasswordPage ==", _app.Screen);
            phone.Fill("Current Password", "Wrong1234");
            phone.Fill("New Password", "Changed123");
            phone.Fill("Retype New Password", "Changed123");
            phone.Tap("Change Password");
            Assert.Contains("The current password is incorrect.", _app.Screen);
            phone.Tap("OK");

            // Only Current and Retype are filled again: New Password still holds Changed123 from
            // the first try, so Changed123 against Changed124 is a mismatch.
            phone.Fill("Current Password", BoardMemberPassword);
            phone.Fill("Retype New Password", "Changed124");
            phone.Tap("Change Password");
            Assert.Contains("Passwords do not match", _app.Screen);
            phone.Tap("OK");
            // Both refusals leave the server's stored password unchanged.
            Assert.Equal(BoardMemberPassword, _app.Data.FindUserByEmail(BoardMember).Password);

            phone.Fill("Retype New Password", "Changed123");
            phone.Tap("Change Password");
            Assert.Contains("Your password has been changed.", _app.Screen);

            _app.SignIn(BoardMember, "Changed123");
            Assert.StartsWith("== LandingPage ==", _app.Screen);
        }
        finally
        {
            // Restores the board member password that other tests sign in with.
            SetPassword(BoardMember, BoardMemberPassword);
        }
    }

    [Fact]
    public void Fingerprint_SignsInWithTheKeptCredentials_OnlyWhenTurnedOn()
    {
        var phone = _app.FreshStart();
        phone.Tap("SIGN IN");
        // With fingerprint sign-in not yet turned on, the fingerprint button only prompts the user
        // to enable it.
        phone.Tap("fingerprint");
        Assert.Contains("Turn on fingerprint sign-in", _app.Screen);

        _app.Open("Security", null, Homeowner, HomeownerPassword);
        // On the Security page, Toggle(1) turns fingerprint sign-in on while the homeowner is
        // signed in, so the credentials are kept for the fingerprint tap after sign-out.
        phone.Toggle(1);
        phone.Menu();
        phone.Tap("Sign Out");
        Assert.Equal("== LoginPage ==", _app.PageTitle);

        phone.Tap("fingerprint");
        Assert.StartsWith("== LandingPage ==", _app.Screen);
        Assert.True(Settings.UseFingerprintAuthentication);
    }

    [Fact]
    public void RemoveAccount_NeverMindGoesBack_RemoveDeletesTheUser()
    {
        lock (_app.Data.Lock)
        {
            // Adds a throwaway user with one Willow Creek membership so that the deletion does not
            // touch a seeded account.
            _app.Data.Users.Add(new UserRecord { Id = 1901, FirstName = "Rita", LastName = "Moss", Email = "rita.moss@example.com", Password = "Leaving123" });
            _app.Data.Memberships.Add(new MembershipRecord { UserId = 1901, CommunityId = 1, ResidentKey = 500100190 });
        }
        var phone = _app.SignIn("rita.moss@example.com", "Leaving123");
        phone.Menu();
        phone.Tap("Remove Account");
        Assert.StartsWith("== RemoveAccountPage ==", _app.Screen);

        phone.Tap("Never Mind");
        Assert.StartsWith("== LandingPage ==", _app.Screen);

        // The first Remove only opens the confirmation; the account is deleted only by the second
        // Remove.
        phone.Tap("Remove Account");
        phone.Tap("Remove");
        Assert.Contains("Are you sure you want to delete your account?", _app.Screen);
        phone.Tap("Remove");

        Assert.Equal("== LoginPage ==", _app.PageTitle);
        Assert.Null(_app.Data.FindUserByEmail("rita.moss@example.com"));
        _app.SignIn("rita.moss@example.com", "Leaving123");
        Assert.Contains("Incorrect email or password.", _app.Screen);
    }

    [Fact]
    public void Notifications_ListedNewestFirst_RemoveDeletesOnTheServer_ManageOpensTheSettings()
    {
        var phone = _app.Open("Notifications", null, Homeowner, HomeownerPassword);
        NotificationRecord removed = null;
        try
        {
            var screen = _app.Screen;
            Assert.StartsWith("== NotificationsPage ==", screen);
            Assert.Contains("Notifications are enabled", screen);
            // Dates earlier on the screen have smaller IndexOf values, so these two comparisons
            // check newest-first order.
            Assert.True(screen.IndexOf("06/01/2026") < screen.IndexOf("05/20/2026"));
            Assert.True(screen.IndexOf("05/20/2026") < screen.IndexOf("04/02/2026"));
            Assert.DoesNotContain("Gate code", screen);

            // The record is kept before the tap, so the finally block can put it back after the
            // server deletes notification 2.
            removed = _app.Data.Notifications.First(n => n.Id == 2);
            phone.Tap("xmark");
            Assert.DoesNotContain(_app.Data.Notifications, n => n.Id == 2);
            Assert.DoesNotContain("Annual meeting", _app.Screen);

            phone.Tap("Manage");
            Assert.Contains("app settings", phone.Opened);
        }
        finally
        {
            // Re-adds the notification only if it is missing, so a test that failed before the
            // delete does not create a duplicate.
            lock (_app.Data.Lock)
                if (removed != null && !_app.Data.Notifications.Contains(removed))
                    _app.Data.Notifications.Add(removed);
        }
    }

    [Fact]
    public void Feedback_EmptyIsRefused_AMessageReachesTheServerWithTheAccountData()
    {
        var phone = _app.Open("Feedback", null, Homeowner, HomeownerPassword);
        // Compared after each refused send to show that neither the empty form nor the offline
        // attempt stored any feedback.
        var count = _app.Data.Feedback.Count;

        phone.Tap("Send");
        Assert.Contains("Please fill in all fields.", _app.Screen);
        phone.Tap("OK");
        Assert.Equal(count, _app.Data.Feedback.Count);

        phone.Fill("Your message", "Please add a dark mode.");
        _app.Offline(() => phone.Tap("Send"));
        Assert.Contains("Your message could not be sent.", _app.Screen);
        phone.Tap("OK");
        Assert.Equal(count, _app.Data.Feedback.Count);

        phone.Tap("Send");
        Assert.Contains("Your feedback has been sent.", _app.Screen);
        // The server appends the account number and resident name to the typed text and sets
        // ReplyTo to the signed-in address.
        var sent = _app.Data.Feedback.Last();
        Assert.StartsWith("Please add a dark mode.", sent.MessageText);
        Assert.Contains("Account # 500100101", sent.MessageText);
        Assert.Contains("Jane Carter", sent.MessageText);
        Assert.Equal(Homeowner, sent.ReplyTo);

        phone.Tap("OK");
        Assert.StartsWith("== LandingPage ==", _app.Screen);
    }
}
