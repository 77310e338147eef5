/*
 * Follows the app from launch and sign-in to the landing page. It checks which tiles the
 * community's active features and the user's role bring up, and what is kept between starts:
 * credentials, token, chosen community and the update reminder. It also checks that resume reloads
 * features and that the navigation history resets at the landing page. Tests that change the
 * shared server data, such as the latest version or a feature flag, restore it in finally.
 */
using PelraNor.Data;
using PelraNor.Views;
using Xunit;
using static PelraNor.Tests.AppFixture;

namespace PelraNor.Tests;

/// <summary>
/// From launch through sign-in to the landing page, the menu, sign-out, the update prompt and resume.
/// </summary>
[Collection("app")]
public class StartTests
{
    /// <summary>
    /// Fixture shared across the "app" collection.
    /// </summary>
    readonly AppFixture _app;

    /// <summary>
    /// Receives the collection's shared fixture.
    /// </summary>
    public StartTests(AppFixture app)
    {
        _app = app;
    }

    [Fact]
    public void Start_ShowsRegisterAndSignIn_SignInOpensLoginPage()
    {
        // FreshStart opens the app with no saved sign-in, so the start page is shown.
        var phone = _app.FreshStart();
        Assert.Equal("== StartPage ==", _app.PageTitle);
        Assert.Contains("<Register>", _app.Screen);

        Assert.True(phone.Tap("SIGN IN"));

        Assert.Equal("== LoginPage ==", _app.PageTitle);
        Assert.Contains("[Email Address]", _app.Screen);
    }

    [Fact]
    public void SignIn_Homeowner_SeesTheActiveFeaturesOfTheCommunity()
    {
        _app.SignIn(Homeowner, HomeownerPassword);

        var screen = _app.Screen;
        Assert.StartsWith("== LandingPage ==", screen);
        Assert.Contains("Willow Creek HOA", screen);
        Assert.Contains("<eStatements>", screen);
        Assert.Contains("<Guest Passes>", screen);
        // Only the e-mail variant of compliance concern is on, which is enough for its tile.
        Assert.Contains("<Compliance Concern>", screen);
        Assert.Contains("<Sign Out>", screen);
        Assert.DoesNotContain("<Room Schedule>", screen);
        Assert.DoesNotContain("<Board Dashboard>", screen);
    }

    [Fact]
    public void SignIn_BoardMember_SeesBoardVueTiles()
    {
        _app.SignIn(BoardMember, BoardMemberPassword);

        Assert.Contains("BoardVue", _app.Screen);
        Assert.Contains("<Board Dashboard>", _app.Screen);
        Assert.Contains("<Record Archive>", _app.Screen);
    }

    [Fact]
    public void SignIn_WrongPassword_ShowsAlertAndStaysOnLoginPage()
    {
        // A wrong password leaves the login page behind an alert and saves no password.
        var phone = _app.SignIn(Homeowner, "Wrong-password1");

        Assert.StartsWith("== popup AlertMessagePage", _app.Screen);
        Assert.Contains("Incorrect email or password.", _app.Screen);
        phone.Tap("OK");
        Assert.Equal("== LoginPage ==", _app.PageTitle);
        Assert.Null(Settings.LastPassword);
    }

    [Fact]
    public void SignIn_EmptyPassword_IsRefusedBeforeAnyCall()
    {
        // An empty password is refused with the fill-in alert, and no password is saved.
        var phone = _app.SignIn(Homeowner, "");

        Assert.Contains("Please fill in all fields.", _app.Screen);
        phone.Tap("OK");
        Assert.Equal("== LoginPage ==", _app.PageTitle);
        Assert.Null(Settings.LastPassword);
    }

    [Fact]
    public void SilentSignIn_NextStartSignsInWithTheSavedCredentials()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);
        Assert.StartsWith("== LandingPage ==", _app.Screen);

        // Restart reuses the saved credentials, so the landing page comes up without the login
        // page.
        phone.Restart();

        Assert.StartsWith("== LandingPage ==", _app.Screen);
        Assert.Contains("Willow Creek HOA", _app.Screen);
    }

    [Fact]
    public void CommunitySelection_ChangesTheTiles_AndIsKeptForTheNextStart()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        Assert.True(phone.Pick("", "Cedar Ridge"));

        var screen = _app.Screen;
        Assert.Contains("Cedar Ridge Community Association", screen);
        Assert.Contains("<Tickets & Fitness>", screen);
        // Only the SP variant of maintenance request is on there.
        Assert.Contains("<Maintenance Request>", screen);
        Assert.DoesNotContain("<Guest Passes>", screen);

        // The community picked before the restart is the one shown after it.
        phone.Restart();

        Assert.Contains("Cedar Ridge Community Association", _app.Screen);
        Assert.Contains("<Tickets & Fitness>", _app.Screen);
    }

    [Fact]
    public void Menu_ShowsTheGroupedEntries_AndAnEntryRunsItsJob()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        Assert.True(phone.Menu());

        var menu = _app.Screen;
        Assert.StartsWith("== menu MenuPage", menu);
        // Each group heading comes before its entries.
        Assert.True(menu.IndexOf("Account") < menu.IndexOf("<eStatements>"));
        Assert.True(menu.IndexOf("Settings") < menu.IndexOf("<Sign Out>"));

        phone.Tap("Sign Out");
        Assert.Equal("== LoginPage ==", _app.PageTitle);
    }

    [Fact]
    public void SignOut_ClearsTheSession_AndTheNextStartDoesNotSignIn()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        phone.Tap("Sign Out");

        Assert.Equal("== LoginPage ==", _app.PageTitle);
        // Sign-out clears both the stored token and the saved password, so the restart below lands
        // on the start page.
        Assert.Null(PropertiesManager.GetValue<string>("Token"));
        Assert.Null(Settings.LastPassword);

        phone.Restart();
        Assert.Equal("== StartPage ==", _app.PageTitle);
        Assert.Contains("<SIGN IN>", _app.Screen);
    }

    [Fact]
    public void UpdatePrompt_RemindMeLater_SkipsTheNextTwoStarts()
    {
        // The server now reports a newer version than the app, which brings up the prompt after
        // sign-in.
        _app.Data.LatestAppVersion = "1.3.0";
        try
        {
            var phone = _app.SignIn(Homeowner, HomeownerPassword);
            Assert.Contains("Version 1.3.0 is available", _app.Screen);
            Assert.Contains("<Update>", _app.Screen);

            // After "Remind me Later", the next two restarts skip the prompt and the third shows
            // it again.
            phone.Tap("Remind me Later");
            Assert.StartsWith("== LandingPage ==", _app.Screen);

            phone.Restart();
            Assert.StartsWith("== LandingPage ==", _app.Screen);
            phone.Restart();
            Assert.StartsWith("== LandingPage ==", _app.Screen);
            phone.Restart();
            Assert.Contains("Version 1.3.0 is available", _app.Screen);

            phone.Tap("Update");
            Assert.Contains(phone.Opened, opened => opened.Contains("play.google.com"));
        }
        finally
        {
            _app.Data.LatestAppVersion = "1.2.3";
        }
    }

    [Fact]
    public void UpdatePrompt_IsNotShownForTheLatestVersion()
    {
        // With the fixture's default latest version, no prompt appears.
        _app.SignIn(Homeowner, HomeownerPassword);

        Assert.StartsWith("== LandingPage ==", _app.Screen);
    }

    [Fact]
    public void Resume_RefetchesTheFeatures_AndRefreshesTheTiles()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);
        Assert.DoesNotContain("<Room Schedule>", _app.Screen);

        // The flag is turned on after sign-in, so only a resume can make the tile appear.
        _app.Data.SetFeatureActive(1, Constants.CommunityRoomScheduleMenuFeature, true);
        try
        {
            phone.Resume();
            Assert.Contains("<Room Schedule>", _app.Screen);
        }
        finally
        {
            _app.Data.SetFeatureActive(1, Constants.CommunityRoomScheduleMenuFeature, false);
        }
    }

    [Fact]
    public void Navigation_BackReturnsToThePreviousScreen_AndTheLandingPageStartsTheHistoryAnew()
    {
        var phone = _app.SignIn(Homeowner, HomeownerPassword);

        // Reads the title of the top page in the flyout's detail navigation, from inside the
        // phone's Invoke.
        string Current() => phone.Invoke(() => ((NavigationPage)((FlyoutPage)Application.Current.MainPage).Detail).CurrentPage.Title);
        phone.Invoke(() => NavigationManager.NavigateTo(new NavigationPage(new ContentPage { Title = "A" })));
        phone.Invoke(() => NavigationManager.NavigateTo(new NavigationPage(new ContentPage { Title = "B" })));
        // Back from B returns to A.
        phone.Invoke(() => NavigationManager.NavigateBack());
        Assert.Equal("A", Current());

        // Navigating to a LandingPage starts the history anew. Back then has nowhere to go and the
        // stack holds a single entry.
        phone.Invoke(() => NavigationManager.NavigateTo(new NavigationPage(new LandingPage { Title = "Landing" })));
        phone.Invoke(() => NavigationManager.NavigateBack());
        Assert.Equal("Landing", Current());
        Assert.Single(phone.Invoke(() => NavigationManager.GetCurrentNavStack()));
    }
}
