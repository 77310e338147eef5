/*
 * Drives the screen that finishes a sign-up or, in one-time-link mode, resets the password of an
 * existing account. The constructor starts one of two fire-and-forget lookups. One checks the
 * one-time link with the identity service to fetch the email. The other has the REST service
 * decode the completion code into name, email, resident and contact keys, then fetches the
 * birthdate and age restriction. SetPasswordCommand validates both password fields and posts
 * either a registration or a password change, chosen by IsOneTimeLink. Success saves the
 * credentials in Settings and swaps the main page for the login page.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Views;
using Newtonsoft.Json;
using Application = Microsoft.Maui.Controls.Application;

namespace PelraNor.ViewModels;

public class RegistrationCompletionViewModel: BaseViewModel
{
    private string _firstName;
    private string _lastName;
    private DateTime _birthdate;
    private string _loginEmail;
    private string _password;
    private string _retypePassword;
    private string _retypedPasswordPlaceholderColor;
    private bool _isAgeRestricted = false;
    private bool _isUnder13Flag = false;
    /// <summary>
    /// Resident and contact keys filled by DecodeCompletionCode and sent back unchanged when
    /// registering; they stay 0 in one-time-link mode.
    /// </summary>
    private long _residentKey = 0;
    private int _contactKey = 0;
    
    private bool _showPassword;
    private ImageSource _imageShowPasswordImageSource;

    public ICommand SetPasswordCommand { get; protected set; }

    public RegistrationCompletionViewModel(string completionCode, bool isOneTimeLink = false)
    {
        IsOneTimeLink = isOneTimeLink;
        // The predicate reads the shared flag that CanExecuteCommands sets, so the button greys
        // out while a lookup or submit is in flight.
        SetPasswordCommand = new Command(SetPassword, () => _canExecuteCommands);
        RegistrationCompletionCode = completionCode;

        // Both branches are async void, so the constructor returns at their first await. Each
        // disables the commands before that await, so a password cannot be submitted before the
        // lookup ends.
        if (isOneTimeLink)
        {
            CheckOneTimeLink();
        }
        else
        {
            DecodeCompletionCode();
        }
    }

    public  bool IsOneTimeLink { get; set; }
    public string RegistrationCompletionCode { get; set; }

    public bool showPassword
    {
        get => _showPassword;
        set
        {
            SetProperty(ref _showPassword, value);
            
        }

    }
    /// <summary>
    /// The getter ignores the stored field and picks the icon from showPassword on each read; the
    /// setter only stores and notifies.
    /// </summary>
    public ImageSource ImageShowPasswordImageSource
    {
        get
        {
            if (showPassword)
                return ImagesCache.GetImageFromResource("PelraNor.Images.ShowPass.png");
            return ImagesCache.GetImageFromResource("PelraNor.Images.HidePass.png");
        }
        set
        {
            _imageShowPasswordImageSource = value;
            OnPropertyChanged(nameof(ImageShowPasswordImageSource));
        }
    }
    
    public string FirstName
    {
        get => _firstName;
        set => SetProperty(ref _firstName, value);
    }
    public string LastName
    {
        get => _lastName;
        set => SetProperty(ref _lastName, value);
    }
    public string LoginEmail
    {
        get => _loginEmail;
        set => SetProperty(ref _loginEmail, value);
    }
    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }
    public string RetypePassword
    {
        get => _retypePassword;
        set => SetProperty(ref _retypePassword, value);
    }
    public string RetypedPasswordPlaceholderColor
    {
        get
        {
            return _retypedPasswordPlaceholderColor;
        }
        set 
        {
            if (_retypedPasswordPlaceholderColor != value) //it's important to prevent infinite rotation
            {
                SetProperty(ref _retypedPasswordPlaceholderColor, value);
            }
        }
    }
    public DateTime Birthdate
    {
        get => _birthdate;
        set => SetProperty(ref _birthdate, value);
    }
    public bool IsAgeRestricted
    {
        get => _isAgeRestricted;
        set => SetProperty(ref _isAgeRestricted, value);
    }
    public bool IsUnder13Flag
    {
        get => _isUnder13Flag;
        set => SetProperty(ref _isUnder13Flag, value);
    }

    public void ShowHideClick()
    {
        // ImageShowPasswordImageSource derives from showPassword, so its change is raised
        // explicitly here for the icon binding to refresh.
        showPassword = !showPassword;
        OnPropertyChanged(nameof(ImageShowPasswordImageSource));
    }
    
    private async void CheckOneTimeLink()
    {
        IsBusy = true;
        CanExecuteCommands(false);
        // Called from the constructor: a redirect must land after the caller has shown this page.
        await Task.Yield();

        try
        {
            var response = await new IdpRestManager().CheckOneTimeLink(RegistrationCompletionCode);

            if (response.IsSuccessStatusCode)
            {
                var resString = await response.Content.ReadAsStringAsync();
                var respTran = JsonConvert.DeserializeObject<ReturnIdpTransport>(resString);
                // Message carries the account email on success and the error text to show
                // otherwise.
                if (respTran.IsSuccess)
                {
                    LoginEmail = respTran.Message;
                    
                }
                else
                {
                    await AlertMessageHelper.ShowAlert("", respTran.Message);
                    RedirectToSilentLogin();
                }
            }
            else
            {
                await AlertMessageHelper.ShowAlert("", "Password reset link validation failed. Please try again later.");
                RedirectToSilentLogin();
            }
        }
        catch
        {
            // No answer, or an empty one.
            await AlertMessageHelper.ShowAlert("", "Password reset link validation failed. Please try again later.");
            RedirectToSilentLogin();
        }

        // Reached on every path, including after a redirect, so the commands are re-enabled even
        // when this page has been replaced.
        CanExecuteCommands(true);
        IsBusy = false;
    }

    private async void DecodeCompletionCode()
    {
        IsBusy = true;
        CanExecuteCommands(false);

        using var client = new HttpClient();
        // Turns off the Expect: 100-continue handshake so the body goes out with the headers in a
        // single request.
        client.DefaultRequestHeaders.ExpectContinue = false;
        var uri = new Uri(Constants.RestUrl + $"user/decodecontactdata");
        // The code is sent as a bare JSON string by wrapping it in quotes, e.g. abc becomes "abc".
        var content = new StringContent("\"" + RegistrationCompletionCode + "\"", Encoding.UTF8, "application/json");
        HttpResponseMessage response = null;
        try
        {
            response = await client.PostAsync(uri, content);
        }
        catch
        {
        }

        // A thrown send leaves response null, so the null-conditional comparison routes it to the
        // error branches below.
        if (response?.StatusCode == HttpStatusCode.OK)
        {
            var resString = await response.Content.ReadAsStringAsync();
            var contactData = JsonConvert.DeserializeObject<ResidentContactToVerify>(resString );
            if (contactData != null)
            {
                FirstName = contactData.FirstName;
                LastName = contactData.LastName;
                LoginEmail = contactData.Email;
                _residentKey = contactData.ResidentKey;
                _contactKey = contactData.ContactKey;
                // Default shown until the birthdate call succeeds and its text parses; otherwise
                // it stays 1970-01-01.
                Birthdate = new DateTime(1970, 1, 1);

                var resp = await new IdpRestManager().GetBirthdateForContact(_residentKey, _contactKey);
                if (resp.IsSuccessStatusCode)
                {
                    var respString = await resp.Content.ReadAsStringAsync();
                    // The date arrives as a JSON string, so the quotes are stripped before
                    // parsing: "2001-05-12" becomes 2001-05-12.
                    if (DateTime.TryParse(respString.Replace("\"",""), out var birthdate))
                    {
                        Birthdate = birthdate;
                    }
                }

                uri = new Uri(Constants.RestUrl + $"user/IsCommunityAgeRestrictedByResident");
                var json = JsonConvert.SerializeObject(new
                    {residentKey = _residentKey, contactKey = _contactKey});
                content = new StringContent(json, Encoding.UTF8, "application/json");
                response = await client.PostAsync(uri, content);
                // Only the status code is used: any success status marks the community as
                // age-restricted, and the body is not read.
                IsAgeRestricted = response.IsSuccessStatusCode;
            }
            else
            {
                await AlertMessageHelper.ShowAlert("", "The specified user was not found. Please start registration again.");
            }
        }
        else
        {
            if (response?.StatusCode == HttpStatusCode.NoContent) //verification is obsolete
            {
                await AlertMessageHelper.ShowAlert("",
                    "You have already registered. Sign in with your email and password. If you do not remember your password, please click Forgot Password");
                try
                {
                    // Clears the saved email and password, the opposite of RedirectToSilentLogin,
                    // which stores them, before showing the login page.
                    Settings.LastEmail = string.Empty;
                    Settings.LastPassword = string.Empty;
                    Application.Current.MainPage = new NavigationPage(new LoginPage(new UserViewModel()));
                }
                catch
                {
                }
            }
            else
            {
                await AlertMessageHelper.ShowAlert("", "An error occurred while looking up resident data. Try again, please.");
            }
        }

        CanExecuteCommands(true);
        IsBusy = false;
    }

    /// <summary>
    /// Checks run in order: empty fields, then mismatch, then strength. Each failure exits through
    /// BreakAsyncOperationWithError, which re-enables the commands.
    /// </summary>
    private async void SetPassword()
    {
        IsBusy = true;
        CanExecuteCommands(false);

        if (string.IsNullOrEmpty(Password) || string.IsNullOrEmpty(RetypePassword))
        {
            await BreakAsyncOperationWithError("Please fill in all the fields");
            return;
        }

        if (Password != RetypePassword)
        {
            await BreakAsyncOperationWithError("Passwords do not match.  Please check and re-enter.");
            return;
        }

        // Both lookaheads scan the whole input: Abcdefg passes with 7 characters, upper A and
        // lower b, while abcdefg fails for lacking an upper case letter.
        var passwordRegex = @"^(?=.*?[a-z])(?=(.*[A-Z]){1,}).{7,}$"; //min7, min 1 Upper Case and min 1 Lower Case

        // The 250 ms timeout bounds matching time; Regex.IsMatch throws RegexMatchTimeoutException
        // if it is exceeded.
        var passwordValid = Regex.IsMatch(Password ?? string.Empty, passwordRegex,
            RegexOptions.None, TimeSpan.FromMilliseconds(250));
        if (!passwordValid)
        {
            await BreakAsyncOperationWithError
                ("Password must contain at least 7 characters and at least 1 upper case and 1 lower case letter.");
            return;
        }

        // A one-time link means the account already exists, so only its password changes;
        // otherwise a new user is registered from the decoded contact data.
        if (IsOneTimeLink)
        {
            await ChangePasswordForExistedUser();
        }
        else
        {
            await RegisteruserWithPassword();
        }

        CanExecuteCommands(true);
        IsBusy = false;
    }

    /// <summary>
    /// Sends the decoded keys and names with the chosen password. An OK reply goes to the login
    /// page with these credentials; anything else, including a failed send, shows an alert and
    /// leaves this page open.
    /// </summary>
    private async Task RegisteruserWithPassword()
    {
        var contactToRegister = new ResidentContactToVerify()
        {
            FirstName = FirstName,
            LastName = LastName,
            Email = LoginEmail,
            ResidentKey = _residentKey,
            ContactKey = _contactKey,
            Password = Password
        };

        var json = JsonConvert.SerializeObject(contactToRegister);
        using var client = new HttpClient();
        client.DefaultRequestHeaders.ExpectContinue = false;
        var uri = new Uri(Constants.RestUrl + $"user/registeruserbycontactinfo");
        var content = new StringContent(json, Encoding.UTF8, "application/json");
        HttpResponseMessage response = null;
        try
        {
            response = await client.PostAsync(uri, content);
        }
        catch
        {
        }

        if (response?.StatusCode == HttpStatusCode.OK)
        {
            RedirectToSilentLogin();
        }
        else
        {
            await AlertMessageHelper.ShowAlert("", "An error occurred during user registration. Try again, please.");
        }
    }

    private async Task ChangePasswordForExistedUser()
    {
        using var client = new HttpClient();
        client.DefaultRequestHeaders.ExpectContinue = false;
        // The control value is a hash of the email, the new password and a fixed suffix joined by
        // dots. It goes in the query string, with the same email and password in the body.
        var controlString = LoginEmail + "." + Password + ".CONTROL_SECRET_PLACEHOLDER";
        var hash = HashingService.GetHash(controlString);
        var uri = new Uri(Constants.RestUrl + $"user/ChangePasswordFromIdp?control={hash}");
        var json = JsonConvert.SerializeObject(new {email = LoginEmail, newPassword = Password});
        var content = new StringContent(json, Encoding.UTF8, "application/json");
        HttpResponseMessage response = null;
        try
        {
            response = await client.PostAsync(uri, content);
        }
        catch
        {
        }

        if (response?.StatusCode == HttpStatusCode.OK)
        {
            RedirectToSilentLogin();
        }
        else
        {
            await AlertMessageHelper.ShowAlert("", "An error occurred while changing the password. Try again, please.");
        }
    }

    /// <summary>
    /// Stores the entered credentials in Settings and replaces the root page with a new login page;
    /// an exception while building that page is caught and the current page stays.
    /// </summary>
    private void RedirectToSilentLogin()
    {
        Settings.LastEmail = LoginEmail;
        Settings.LastPassword = Password;
        try
        {
            Application.Current.MainPage = new NavigationPage(new LoginPage(new UserViewModel()));
        }
        catch
        {
        }
    }

    /// <summary>
    /// Early exits in SetPassword return before its own re-enable lines, so this method does that
    /// cleanup after showing the alert.
    /// </summary>
    private async Task BreakAsyncOperationWithError(string errorText)
    {
        await AlertMessageHelper.ShowAlert("", errorText);
        CanExecuteCommands(true);
        IsBusy = false;
    }

    /// <summary>
    /// Both casts assume the commands were created as Command; BackCommand comes from the base view
    /// model.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)SetPasswordCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
    }

}
