/*
 * Starts on a navigation page holding the start screen, with a dark or light resource dictionary
 * merged to match the system theme. A registration or reset link replaces the whole main page, and
 * each resume is reported to CommunityFeaturesHelper.
 */
using PelraNor.Helpers;
using PelraNor.Resources;
using PelraNor.ViewModels;
using PelraNor.Views;

namespace PelraNor;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        Resources.MergedDictionaries.Add(RequestedTheme == AppTheme.Dark ? new DarkTheme() : new LightTheme());

        MainPage = new NavigationPage(new StartPage(new UserViewModel()));
    }

    /// <summary>
    /// The links the identity server mails: pelranor://register?code=... completes a registration,
    /// pelranor://resetpassword?code=... sets a new password.
    /// </summary>
    protected override void OnAppLinkRequestReceived(Uri uri)
    {
        var code = System.Web.HttpUtility.ParseQueryString(uri.Query)["code"];
        // A link with no code, or an empty one, leaves the current page as it is.
        if (string.IsNullOrEmpty(code))
            return;
        // Any other host is ignored; the reset page reuses the completion view model with its
        // second argument set to true.
        if (uri.Host == "register")
            MainPage = new NavigationPage(new CompleteRegistrationPage(new RegistrationCompletionViewModel(code)));
        else if (uri.Host == "resetpassword")
            MainPage = new NavigationPage(new SetNewPasswordPage(new RegistrationCompletionViewModel(code, true)));
    }

    protected override void OnResume()
    {
        CommunityFeaturesHelper.FeaturesData.SendAppResumed();
    }
}
