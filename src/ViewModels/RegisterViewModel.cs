/*
 * Runs the registration steps, keeping the current one as the name of its visibility property in
 * _step, so exactly one step view is shown. A known e-mail ends with the server's message. A
 * NotFound reply leads to lookup by account number, a choice of contacts, and then a mailed link,
 * a texted code followed by a new e-mail, or a customer service call request. Every server call
 * goes through Send, which disables the commands while it runs, and every final reply goes through
 * ShowResult, which on success offers LoginPage.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Behaviours;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels;

/// <summary>
/// RegistrationPage's steps: an e-mail the identity server knows gets a completion link; otherwise
/// the account number finds the account's contacts, and the chosen one is confirmed by a mailed
/// link, by a texted code and a new e-mail, or by a call from customer service.
/// </summary>
public class RegisterViewModel : BaseViewModel
{
    /// <summary>
    /// Holds the nameof of the visible step's property; registration starts at the e-mail step.
    /// </summary>
    private string _step = nameof(MailFlowVisible);
    private string _email;
    private string _emailPlaceholderColor = "Gray";
    private bool _isAgree;
    private string _residentKey;
    private List<ContactToVerify> _contactsToVerify;
    private ContactToVerify _selectedContactToVerify;
    private string _enteredConfirmationCode;
    private string _enteredNewEmail;
    private string _myPhoneCorCustomerService;

    public ICommand RegisterSubmitCommand { get; protected set; }
    public ICommand FindAccountCommand { get; protected set; }
    public ICommand ConfirmContactCommand { get; protected set; }
    public ICommand ConfirmCodeCommand { get; protected set; }
    public ICommand SetNewEmailCommand { get; protected set; }
    public ICommand CustomerServiceCommand { get; protected set; }
    public ICommand LoginPageCommand { get; protected set; }
    public ICommand TermsOfServiceCommand { get; protected set; }
    public ICommand PrivacyPolicyCommand { get; protected set; }

    public RegisterViewModel()
    {
        RegisterSubmitCommand = new Command(RegisterSubmit, () => _canExecuteCommands);
        FindAccountCommand = new Command(FindAccount, () => _canExecuteCommands);
        ConfirmContactCommand = new Command(ConfirmContact, () => _canExecuteCommands);
        ConfirmCodeCommand = new Command(ConfirmCode, () => _canExecuteCommands);
        SetNewEmailCommand = new Command(SetNewEmail, () => _canExecuteCommands);
        CustomerServiceCommand = new Command(CustomerService, () => _canExecuteCommands);
        LoginPageCommand = new Command(OpenLoginPage, () => _canExecuteCommands);
        // These two commands have no CanExecute, so they stay usable while a request runs; they
        // open the page inside the app in a BrowserPage.
        TermsOfServiceCommand = new Command(() => OpenBrowser(Constants.TermsOfServiceUrl));
        PrivacyPolicyCommand = new Command(() => OpenBrowser(Constants.PrivacyPolicyUrl));
    }

    public bool MailFlowVisible => _step == nameof(MailFlowVisible);
    public bool AccountFlowVisible => _step == nameof(AccountFlowVisible);
    public bool SelectConfirmmethodVisible => _step == nameof(SelectConfirmmethodVisible);
    public bool EnterConfirmCodeVisible => _step == nameof(EnterConfirmCodeVisible);
    public bool SetNewEmailVisible => _step == nameof(SetNewEmailVisible);
    public bool ContactToCustomerServiceVisible => _step == nameof(ContactToCustomerServiceVisible);

    public string Email
    {
        get => _email;
        set => SetProperty(ref _email, value);
    }

    /// <summary>
    /// Hides the base member of the same name; RegisterSubmit sets it to Red for an invalid e-mail
    /// and back to Gray once the e-mail passes.
    /// </summary>
    public new string EmailPlaceholderColor
    {
        get => _emailPlaceholderColor;
        set => SetProperty(ref _emailPlaceholderColor, value);
    }

    public bool IsAgree
    {
        get => _isAgree;
        set => SetProperty(ref _isAgree, value);
    }

    public string ResidentKey
    {
        get => _residentKey;
        set => SetProperty(ref _residentKey, value);
    }

    public List<ContactToVerify> ContactsToVerify
    {
        get => _contactsToVerify;
        set => SetProperty(ref _contactsToVerify, value);
    }

    public ContactToVerify SelectedContactToVerify
    {
        get => _selectedContactToVerify;
        set => SetProperty(ref _selectedContactToVerify, value);
    }

    public string EnteredConfirmationCode
    {
        get => _enteredConfirmationCode;
        set => SetProperty(ref _enteredConfirmationCode, value);
    }

    public string EnteredNewEmail
    {
        get => _enteredNewEmail;
        set => SetProperty(ref _enteredNewEmail, value);
    }

    public string MyPhoneCorCustomerService
    {
        get => _myPhoneCorCustomerService;
        set => SetProperty(ref _myPhoneCorCustomerService, value);
    }

    /// <summary>
    /// The trimmed account number, or 0 when it is empty or not a whole number: 12345 with spaces
    /// gives 12345, 12a gives 0. FindAccount treats 0 as missing, and later steps send this same
    /// parsed value.
    /// </summary>
    private long AccountNumber => long.TryParse(ResidentKey?.Trim(), out var key) ? key : 0;

    private async void RegisterSubmit()
    {
        if (!EmailValidation.IsValid(Email))
        {
            EmailPlaceholderColor = "Red";
            await AlertMessageHelper.ShowAlert("", Localization.Resource.IncorrectEmailAddress, Localization.Resource.OK);
            return;
        }
        EmailPlaceholderColor = "Gray";
        if (!IsAgree)
        {
            await AlertMessageHelper.ShowAlert("", "Please agree to the Terms of Service and Privacy Policy.", Localization.Resource.OK);
            return;
        }

        // Only NotFound moves on to account lookup; any other reply, including null from Send,
        // goes to ShowResult, which shows the server's message or a generic error.
        var response = await Send(() => new IdpRestManager().RegisterByEmail(Email.Trim()));
        if (response?.StatusCode == HttpStatusCode.NotFound)
            ShowStep(nameof(AccountFlowVisible));
        else
            await ShowResult(response);
    }

    private async void FindAccount()
    {
        if (AccountNumber == 0)
        {
            await AlertMessageHelper.ShowAlert("", Localization.Resource.FillUpForm, Localization.Resource.OK);
            return;
        }

        var response = await Send(() => new IdpRestManager().FindContacts(AccountNumber));
        // A null response from Send also lands here and shows the generic error.
        if (response?.StatusCode != HttpStatusCode.OK)
        {
            await ShowResult(response);
            return;
        }
        var contacts = JsonConvert.DeserializeObject<List<ContactToVerify>>(await response.Content.ReadAsStringAsync());
        // A local CustomerService entry is always appended, so the list is never empty and its
        // first item can be preselected; with no contacts from the server, that entry is the only
        // choice.
        contacts.Add(new ContactToVerify { Method = "CustomerService", Text = "Have customer service contact me" });
        ContactsToVerify = contacts;
        SelectedContactToVerify = contacts[0];
        ShowStep(nameof(SelectConfirmmethodVisible));
    }

    private async void ConfirmContact()
    {
        var contact = SelectedContactToVerify;
        if (contact == null)
            return;
        // The local customer service entry never reaches the server; it only switches to the phone
        // number step.
        if (contact.Method == "CustomerService")
        {
            ShowStep(nameof(ContactToCustomerServiceVisible));
            return;
        }

        var response = await Send(() => new IdpRestManager().ConfirmContact(AccountNumber, contact.ContactKey, contact.Method));
        // Only a successful Phone confirmation goes on to the code step; any other method's reply,
        // or a failed Phone request, ends in ShowResult, where success offers LoginPage.
        if (contact.Method == "Phone" && response?.IsSuccessStatusCode == true)
            ShowStep(nameof(EnterConfirmCodeVisible));
        else
            await ShowResult(response);
    }

    private async void ConfirmCode()
    {
        if (string.IsNullOrWhiteSpace(EnteredConfirmationCode))
            return;

        // The code stays in EnteredConfirmationCode because SetNewEmail sends it again with the
        // new address.
        var response = await Send(() => new IdpRestManager().ConfirmCode(AccountNumber, SelectedContactToVerify.ContactKey, EnteredConfirmationCode.Trim()));
        if (response?.IsSuccessStatusCode == true)
            ShowStep(nameof(SetNewEmailVisible));
        else
            await ShowResult(response);
    }

    private async void SetNewEmail()
    {
        // The new address must pass the same validation as the first e-mail before it is sent with
        // the account number, contact key and code.
        if (!EmailValidation.IsValid(EnteredNewEmail))
        {
            await AlertMessageHelper.ShowAlert("", Localization.Resource.IncorrectEmailAddress, Localization.Resource.OK);
            return;
        }

        await ShowResult(await Send(() => new IdpRestManager().SetNewEmail(AccountNumber, SelectedContactToVerify.ContactKey,
            EnteredConfirmationCode.Trim(), EnteredNewEmail.Trim())));
    }

    private async void CustomerService()
    {
        // Only digits count toward the minimum of ten, so spaces and separators are ignored; the
        // number is still sent as typed, only trimmed.
        if (Regex.Replace(MyPhoneCorCustomerService ?? "", @"\D", "").Length < 10)
        {
            await AlertMessageHelper.ShowAlert("", "Please enter a valid phone number.", Localization.Resource.OK);
            return;
        }

        await ShowResult(await Send(() => new IdpRestManager().RequestCustomerServiceCall(AccountNumber, MyPhoneCorCustomerService.Trim())));
    }

    /// <summary>One call to the identity server; null when it cannot be reached.</summary>
    private async Task<HttpResponseMessage> Send(Func<Task<HttpResponseMessage>> call)
    {
        // Without a connection nothing is sent and null is returned; each caller passes that to
        // ShowResult, which shows the generic error.
        if (!Conn)
            return null;

        IsBusy = true;
        CanExecuteCommands(false);
        try
        {
            return await call();
        }
        catch (HttpRequestException)
        {
            return null;
        }
        finally
        {
            CanExecuteCommands(true);
            IsBusy = false;
        }
    }

    /// <summary>
    /// Shows the server's message. A step that has sent its link or request ends the registration
    /// here: OK opens LoginPage.
    /// </summary>
    private async Task ShowResult(HttpResponseMessage response)
    {
        // Success and error bodies are both parsed as ReturnIdpTransport; a null response skips
        // parsing.
        var result = response == null ? null
            : JsonConvert.DeserializeObject<ReturnIdpTransport>(await response.Content.ReadAsStringAsync());
        // Success needs IsSuccess true in the body, not just a success status; an unsuccessful
        // reply without a Message falls back to the generic registration error text.
        if (result?.IsSuccess == true)
            await AlertMessageHelper.ShowAlertWithAction("", result.Message, Localization.Resource.OK, OpenLoginPage);
        else
            await AlertMessageHelper.ShowAlert("", result?.Message ?? "An error occurred during registration. Try again, please.", Localization.Resource.OK);
    }

    private void ShowStep(string step)
    {
        _step = step;
        // Every step property is raised so the old step's view hides as the new one shows.
        OnPropertyChanged(nameof(MailFlowVisible));
        OnPropertyChanged(nameof(AccountFlowVisible));
        OnPropertyChanged(nameof(SelectConfirmmethodVisible));
        OnPropertyChanged(nameof(EnterConfirmCodeVisible));
        OnPropertyChanged(nameof(SetNewEmailVisible));
        OnPropertyChanged(nameof(ContactToCustomerServiceVisible));
    }

    private async void OpenLoginPage()
    {
        await Application.Current.MainPage.Navigation.PushAsync(new LoginPage(new UserViewModel()));
    }

    private async void OpenBrowser(string url)
    {
        await Application.Current.MainPage.Navigation.PushAsync(new BrowserPage(new BrowserViewModel(url)));
    }

    private void CanExecuteCommands(bool value)
    {
        // One flag gates seven commands; the terms and privacy commands are left out.
        _canExecuteCommands = value;
        ((Command)RegisterSubmitCommand).ChangeCanExecute();
        ((Command)FindAccountCommand).ChangeCanExecute();
        ((Command)ConfirmContactCommand).ChangeCanExecute();
        ((Command)ConfirmCodeCommand).ChangeCanExecute();
        ((Command)SetNewEmailCommand).ChangeCanExecute();
        ((Command)CustomerServiceCommand).ChangeCanExecute();
        ((Command)LoginPageCommand).ChangeCanExecute();
    }
}
