/*
 * Runs the Security screen: a fingerprint switch saved to Settings, and a password change form.
 * Both flipping the switch and a successful password change end in KeepFingerprintCredentials,
 * which copies the stored email and password into SecureStorage or removes them. ChangePassword
 * checks the connection, empty fields, matching entries and strength in that order. Only then does
 * it call RestManager, with every command disabled through the shared _canExecuteCommands flag.
 */
using System.Text.RegularExpressions;
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Helpers;

namespace PelraNor.ViewModels;

/// <summary>
/// The Security screen: the fingerprint sign-in switch, and the password change of the signed-in
/// user. The password fields show only for users who signed in with a password.
/// </summary>
public class ChangePasswordViewModel : BaseViewModel
{
    /// <summary>
    /// Read once when the view model is built, so the switch starts in its saved position.
    /// </summary>
    private bool _useFingerprintAuthentication = Settings.UseFingerprintAuthentication;
    private string _currentPassword;
    private string _password;
    private string _retypedPassword;
    private string _retypedPasswordPlaceholderColor = "Gray";

    public ICommand ChangePasswordCommand { get; protected set; }

    public ChangePasswordViewModel()
    {
        ChangePasswordCommand = new Command(ChangePassword, () => _canExecuteCommands);
    }

    public bool BackButtonIsVisible => true;

    /// <summary>
    /// True only when PropertiesManager holds a non-empty "Password", meaning the user signed in
    /// with a password rather than another way.
    /// </summary>
    public bool isSocialHide => !string.IsNullOrEmpty(PropertiesManager.GetValue<string>("Password"));

    /// <summary>On keeps the signed-in user's credentials for the fingerprint image on LoginPage; off forgets them.</summary>
    public bool UseFingerprintAuthentication
    {
        get => _useFingerprintAuthentication;
        set
        {
            // The setting is written and the credentials are kept or removed on every set, even
            // when the value has not changed.
            SetProperty(ref _useFingerprintAuthentication, value);
            Settings.UseFingerprintAuthentication = value;
            KeepFingerprintCredentials();
        }
    }

    public string CurrentPassword
    {
        get => _currentPassword;
        set => SetProperty(ref _currentPassword, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public string RetypedPassword
    {
        get => _retypedPassword;
        set => SetProperty(ref _retypedPassword, value);
    }

    public string RetypedPasswordPlaceholderColor
    {
        get => _retypedPasswordPlaceholderColor;
        set => SetProperty(ref _retypedPasswordPlaceholderColor, value);
    }

    private async void ChangePassword()
    {
        // With no connection the tap does nothing and shows no message here.
        if (!Conn)
            return;
        if (string.IsNullOrEmpty(CurrentPassword) || string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(RetypedPassword))
        {
            // Red marks the empty fields; any later attempt that gets past this check sets it back
            // to Gray.
            RetypedPasswordPlaceholderColor = "Red";
            await AlertMessageHelper.ShowAlert("", Localization.Resource.FillUpForm, Localization.Resource.OK);
            return;
        }
        RetypedPasswordPlaceholderColor = "Gray";
        if (Password != RetypedPassword)
        {
            await AlertMessageHelper.ShowAlert("", "Passwords do not match.  Please check and re-enter.", Localization.Resource.OK);
            return;
        }
        // Needs at least one lowercase letter, at least one uppercase letter and seven or more
        // characters in all. For example, "Abcdefg" passes, while "abcdefg" fails for lacking an
        // uppercase letter.
        if (!Regex.IsMatch(Password, @"^(?=.*?[a-z])(?=(.*[A-Z]){1,}).{7,}$"))
        {
            await AlertMessageHelper.ShowAlert("", Localization.Resource.ChangePasswordHint, Localization.Resource.OK);
            return;
        }

        IsBusy = true;
        // Disabling commands stops a second submit or navigation while the request runs; the
        // finally block turns them back on.
        CanExecuteCommands(false);
        try
        {
            var response = await new RestManager().ChangePassword(CurrentPassword, Password);
            if (response.IsSuccessStatusCode)
            {
                // The new password is stored before KeepFingerprintCredentials runs, so
                // SecureStorage receives the new value and not the old one.
                PropertiesManager.SetValue("Password", Password);
                Settings.LastPassword = Password;
                KeepFingerprintCredentials();
                CurrentPassword = Password = RetypedPassword = null;
                await AlertMessageHelper.ShowAlert("", "Your password has been changed.", Localization.Resource.OK);
            }
            else
            {
                // On a failed status, the response body itself becomes the alert text.
                await AlertMessageHelper.ShowAlert("", await response.Content.ReadAsStringAsync(), Localization.Resource.OK);
            }
        }
        catch (HttpRequestException)
        {
            await AlertMessageHelper.ShowAlert("", "An error occurred while changing the password. Try again, please.", Localization.Resource.OK);
        }
        finally
        {
            CanExecuteCommands(true);
            IsBusy = false;
        }
    }

    private void KeepFingerprintCredentials()
    {
        if (UseFingerprintAuthentication && isSocialHide)
        {
            SecureStorage.Default.SetAsync(UserViewModel.FingerprintEmailKey, PropertiesManager.GetValue<string>("Email"));
            SecureStorage.Default.SetAsync(UserViewModel.FingerprintPasswordKey, PropertiesManager.GetValue<string>("Password"));
        }
        else
        {
            SecureStorage.Default.Remove(UserViewModel.FingerprintEmailKey);
            SecureStorage.Default.Remove(UserViewModel.FingerprintPasswordKey);
        }
    }

    /// <summary>
    /// Sets the flag read by every command's can-execute lambda, then asks each command to re-query
    /// it so bound buttons refresh.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ChangePasswordCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
    }
}
