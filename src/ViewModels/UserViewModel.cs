using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Services;
using PelraNor.Views;

namespace PelraNor.ViewModels;

/// <summary>
/// Start and sign-in: signs in with the typed credentials, or by itself with the saved ones, and
/// opens MainPage for the signed-in user.
/// </summary>
public class UserViewModel : BaseViewModel
{
    private string _email;
    private string _password;
    private string _retypedPasswordPlaceholderColor = "Gray";
    private bool _startPageButtonsIsVisible;

    public ICommand LoginPageCommand { get; protected set; }
    public ICommand LoginSubmitCommand { get; protected set; }
    public ICommand SignInWithAppleCommand { get; protected set; }
    public ICommand RegisterCommand { get; protected set; }
    public ICommand ResetPasswordCommand { get; protected set; }
    public ICommand FingerprintLoginCommand { get; protected set; }

    public UserViewModel()
    {
        LoginPageCommand = new Command(OpenLoginPage, () => _canExecuteCommands);
        LoginSubmitCommand = new Command(LoginSubmit, () => _canExecuteCommands);
        RegisterCommand = new Command(OpenRegistrationPage, () => _canExecuteCommands);
        ResetPasswordCommand = new Command(ResetPassword, () => _canExecuteCommands);
        FingerprintLoginCommand = new Command(FingerprintLogin, () => _canExecuteCommands);
        SignInWithAppleCommand = new Command(SignInWithApple, () => _canExecuteCommands);

        Email = Settings.LastEmail;
        // Saved credentials sign in by themselves; the start buttons show only when that is not possible.
        if (!string.IsNullOrEmpty(Settings.LastEmail) && !string.IsNullOrEmpty(Settings.LastPassword))
            SilentLogin();
        else
            StartPageButtonsIsVisible = true;
    }

    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public string RetypedPasswordPlaceholderColor
    {
        get => _retypedPasswordPlaceholderColor;
        set => SetProperty(ref _retypedPasswordPlaceholderColor, value);
    }

    public bool StartPageButtonsIsVisible
    {
        get => _startPageButtonsIsVisible;
        set => SetProperty(ref _startPageButtonsIsVisible, value);
    }

    private async void OpenLoginPage()
    {
        await Application.Current.MainPage.Navigation.PushAsync(new LoginPage(this));
    }

    private async void OpenRegistrationPage()
    {
        await Application.Current.MainPage.Navigation.PushAsync(new RegistrationPage(new RegisterViewModel()));
    }

    /// <summary>
    /// The server mails a one-time link for setting a new password to the typed e-mail; its
    /// answer is shown either way.
    /// </summary>
    private async void ResetPassword()
    {
        if (string.IsNullOrWhiteSpace(Email))
        {
            RetypedPasswordPlaceholderColor = "Red";
            await AlertMessageHelper.ShowAlert("", "Please enter your email address, then tap Forgot Password.", Localization.Resource.OK);
            return;
        }
        if (!Conn)
            return;

        IsBusy = true;
        CanExecuteCommands(false);
        try
        {
            var response = await new IdpRestManager().ForgotPassword(Email.Trim());
            var result = JsonConvert.DeserializeObject<ReturnIdpTransport>(await response.Content.ReadAsStringAsync());
            await AlertMessageHelper.ShowAlert("", result?.Message ?? "The password reset failed. Please try again later.", Localization.Resource.OK);
        }
        catch (HttpRequestException)
        {
            await AlertMessageHelper.ShowAlert("", "The password reset failed. Please try again later.", Localization.Resource.OK);
        }
        finally
        {
            CanExecuteCommands(true);
            IsBusy = false;
        }
    }

    /// <summary>
    /// Signs in with the credentials kept when fingerprint sign-in was turned on (Security screen),
    /// once the device has checked the fingerprint.
    /// </summary>
    private async void FingerprintLogin()
    {
        var email = await SecureStorage.Default.GetAsync(FingerprintEmailKey);
        var password = await SecureStorage.Default.GetAsync(FingerprintPasswordKey);
        if (!Settings.UseFingerprintAuthentication || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            await AlertMessageHelper.ShowAlert("", "Turn on fingerprint sign-in on the Security screen first.", Localization.Resource.OK);
            return;
        }
        if (!await DependencyService.Get<IFingerprintService>().AuthenticateAsync("Sign in to PelraNor"))
            return;
        if (!await Login(email, password))
            await AlertMessageHelper.ShowAlert("", Localization.Resource.IncorrectEmailOrPassword, Localization.Resource.OK);
    }

    /// <summary>
    /// Apple's sign-in page answers with an identity token that the identity server exchanges for
    /// the user; no password is kept, so the next start does not sign in by itself.
    /// </summary>
    private async void SignInWithApple()
    {
        try
        {
            var result = await WebAuthenticator.Default.AuthenticateAsync(
                new Uri(Constants.IdpUrl + "apple/signin"), new Uri("pelranor://apple"));
            if (!await Login(() => new IdpRestManager().SignInWithApple(result.IdToken ?? result.AccessToken), null))
                await AlertMessageHelper.ShowAlert("", "Sign in with Apple failed.", Localization.Resource.OK);
        }
        catch (TaskCanceledException)
        {
        }
    }

    public const string FingerprintEmailKey = "FingerprintEmail";
    public const string FingerprintPasswordKey = "FingerprintPassword";

    private async void LoginSubmit()
    {
        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(Password))
        {
            RetypedPasswordPlaceholderColor = "Red";
            await AlertMessageHelper.ShowAlert("", Localization.Resource.FillUpForm, Localization.Resource.OK);
            return;
        }
        RetypedPasswordPlaceholderColor = "Gray";

        if (!await Login(Email.Trim(), Password))
            await AlertMessageHelper.ShowAlert("", Localization.Resource.IncorrectEmailOrPassword, Localization.Resource.OK);
    }

    private async void SilentLogin()
    {
        StartPageButtonsIsVisible = false;
        // Called from the constructor: the result must land after App has set its first page.
        await Task.Yield();
        if (!await Login(Settings.LastEmail, Settings.LastPassword))
            StartPageButtonsIsVisible = true;
    }

    /// <summary>
    /// Keeps the session and the credentials, selects the last community used (else the first)
    /// and opens MainPage. False when the server refuses the credentials or cannot be reached.
    /// </summary>
    private Task<bool> Login(string email, string password) =>
        Login(() => new RestManager().Login(email, password), password);

    private async Task<bool> Login(Func<Task<HttpResponseMessage>> signIn, string password)
    {
        if (!Conn)
            return false;

        IsBusy = true;
        CanExecuteCommands(false);
        try
        {
            var response = await signIn();
            if (response.StatusCode != HttpStatusCode.OK)
                return false;

            var user = JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync());
            PropertiesManager.SetValue("UserId", user.Id);
            PropertiesManager.SetValue("FirstName", user.FirstName);
            PropertiesManager.SetValue("LastName", user.LastName);
            PropertiesManager.SetValue("Email", user.Email);
            PropertiesManager.SetValue("Password", password);
            PropertiesManager.SetValue("Token", user.Token);
            PropertiesManager.SetValue("StreetAndUnitNumber", user.StreetAndUnitNumber);
            PropertiesManager.SetValue("City", user.City);
            PropertiesManager.SetValue("State", user.State);
            Settings.LastEmail = user.Email;
            Settings.LastPassword = password;

            CommunityListHelpers.ResetCommunityList();
            var communities = CommunityListHelpers.Communities;
            var community = communities.FirstOrDefault(c => c.CommunityId == Settings.LastCommunityIdForUser) ?? communities.FirstOrDefault();
            PropertiesManager.SetValue("Community", community);
            PropertiesManager.SetValue("Role", community?.Role);

            Application.Current.MainPage = new MainPage();
            return true;
        }
        catch (HttpRequestException)
        {
            return false;
        }
        finally
        {
            CanExecuteCommands(true);
            IsBusy = false;
        }
    }

    /// <summary>
    /// Ends the session on this device: the stored user, the saved password and the selected
    /// community are cleared and LoginPage is shown, so the next start does not sign in by itself.
    /// </summary>
    public static void SignOut()
    {
        NavigationManager.ClearNavigationStack();
        PropertiesManager.SetValue("UserId", -1);
        PropertiesManager.SetValue("LastName", (string)null);
        PropertiesManager.SetValue("FirstName", (string)null);
        PropertiesManager.SetValue("Email", (string)null);
        PropertiesManager.SetValue("Password", (string)null);
        PropertiesManager.SetValue("Token", (string)null);
        PropertiesManager.SetValue("StreetAndUnitNumber", (string)null);
        PropertiesManager.SetValue("City", (string)null);
        PropertiesManager.SetValue("State", (string)null);
        Settings.LastPassword = null;
        CommunityFeaturesHelper.FeaturesData.CurrentCommunity = null;

        Application.Current.MainPage = new NavigationPage(new LoginPage(new UserViewModel()))
        {
            BarTextColor = Colors.White,
        };
        PropertiesManager.SetValue("CurrentCommunityForPropertyDocumentsState", (string)null);
        Settings.PropertyDocumentsDates = null;
        CommunityListHelpers.ResetCommunityList();
    }

    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)LoginPageCommand).ChangeCanExecute();
        ((Command)LoginSubmitCommand).ChangeCanExecute();
        ((Command)RegisterCommand).ChangeCanExecute();
        ((Command)ResetPasswordCommand).ChangeCanExecute();
        ((Command)FingerprintLoginCommand).ChangeCanExecute();
        ((Command)SignInWithAppleCommand).ChangeCanExecute();
    }
}
