/*
 * Backs the maintenance request form. Picking a community stores it, refreshes its features, shows
 * the history command for the SharePoint variant, and prefills the email and phone from the
 * resident directory. Submit checks the connection, validates the fields, then posts the request
 * with the attachments from FormBaseViewModel. On success it alerts, returns to the landing page,
 * and may prompt for a rating. Every command is gated by _canExecuteCommands, which is cleared
 * during each server call.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PelraNor.Behaviours;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels;

/// <summary>
/// View model for the maintenance request form: contact details, the location, a description and
/// attachments. The SharePoint variant keeps a history.
/// </summary>
public class MaintenanceRequestViewModel : FormBaseViewModel
{
    private ObservableCollection<Community> _communities;
    private Community _community;
    private string _dayTimePhoneNumber;
    private string _emailAddress;
    private string _location;
    private string _description;

    public ICommand TrackingCommand { get; protected set; }
    public ICommand CustomerServiceCallCommand { get; protected set; }
    public ICommand CancelCommand { get; protected set; }
    public ICommand SubmitCommand { get; protected set; }

    public MaintenanceRequestViewModel()
    {
        // Tracking opens the concern tracking page in its own navigation page; the true argument
        // is passed to that page as is.
        TrackingCommand = new Command(() => NavigationManager.NavigateTo(new NavigationPage(new ConcernTrackingPage(true))), () => _canExecuteCommands);
        CustomerServiceCallCommand = new Command(CustomerServiceCall, () => _canExecuteCommands);
        CancelCommand = new Command(Back, () => _canExecuteCommands);
        SubmitCommand = new Command(Submit, () => _canExecuteCommands);

        // Commands start disabled; CheckCommunityFeature, run by the selection below, turns them
        // back on.
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Communities[0] throws when the list is empty.
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    public Community SelectedCommunity
    {
        get => _community;
        set
        {
            // Only a real change is handled. value must not be null, because value.Role is read
            // below.
            if (_community == value) return;
            _community = value;
            OnPropertyChanged("SelectedCommunity");
            OnPropertyChanged("Community");
            PropertiesManager.SetValue("Community", value);
            PropertiesManager.SetValue("Role", value.Role);
            CheckCommunityFeature();
        }
    }

    /// <summary>
    /// Reads Name without a null check, so it depends on a community always being selected.
    /// </summary>
    public string Community => SelectedCommunity.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    public string DayTimePhoneNumber
    {
        get => _dayTimePhoneNumber;
        set => SetProperty(ref _dayTimePhoneNumber, value);
    }

    public string EmailAddress
    {
        get => _emailAddress;
        set => SetProperty(ref _emailAddress, value);
    }

    public string MaintenanceLocation
    {
        get => _location;
        set => SetProperty(ref _location, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public string MaintenanceRequestPhoneNumber => Constants.ComplianceConcernPhoneNumber;

    private async void CustomerServiceCall()
    {
        try
        {
            // Only the digits of the number are kept in the tel: URI; "+1 (800) 555-0100" becomes
            // "tel:18005550100".
            await Launcher.OpenAsync(new Uri("tel:" + new string(MaintenanceRequestPhoneNumber.Where(char.IsDigit).ToArray()), UriKind.Absolute));
        }
        catch
        {
            // Any exception from the launcher, not only a missing dialer, ends here.
            await AlertMessageHelper.ShowAlert("", "Phone calls are not supported on this device.", Resource.OK);
        }
    }

    private async void FillContacts(Community community)
    {
        // Offline, the contact fields stay as they are and nothing is fetched.
        if (Conn)
        {
            IsBusy = true;
            CanExecuteCommands(false);
            var contacts = await ResidentDirectoryProfileHelper.GetResidentDirectoryContacts(community);
            EmailAddress = contacts.Email;
            DayTimePhoneNumber = contacts.Phone;
            CanExecuteCommands(true);
            IsBusy = false;
        }
    }

    private async void Submit()
    {
        if (Conn)
        {
            // Commands are disabled before validation, so they are off while a validation alert is
            // open.
            CanExecuteCommands(false);
            IsBusy = true;
            if (ModelIsValid())
            {
                var response = await new RestManager().MaintenanceRequest(new MaintenanceRequest
                {
                    Community = SelectedCommunity,
                    UserId = PropertiesManager.GetValue<long>("UserId").ToString(),
                    DaytimePhone = DayTimePhoneNumber,
                    EmailAddress = EmailAddress,
                    MaintenanceLocation = MaintenanceLocation,
                    Description = Description,
                    Attachments = ToAttachments(Files)
                });
                if (response.IsSuccessStatusCode)
                {
                    // The rating prompt runs 200 ms after the user closes the success alert.
                    await AlertMessageHelper.ShowAlertWithAction("", Resource.MaintenanceRequestSubmitted, Resource.OK, async () =>
                    {
                        await Task.Delay(200);
                        RateHelper.ShowRateDialogIfNeed();
                    });
                    // Successful submits go to the landing page, not back to the page that opened
                    // the form.
                    NavigationManager.GoToExistingLandingPage();
                }
                else if (Conn)
                {
                    await AlertMessageHelper.ShowAlert("", "An error occurred while sending the request. Please try again later.", Resource.OK);
                }
            }
            // Reached on every online path, including failed validation, so the form becomes
            // usable again.
            IsBusy = false;
            CanExecuteCommands(true);
        }
    }

    /// <summary>
    /// Checks run in order and only the first failure is shown. All four fields must be non-empty,
    /// the phone must be exactly 12 characters ("555-123-4567" passes, "5551234567" does not), then
    /// the email must pass EmailValidation.
    /// </summary>
    private bool ModelIsValid()
    {
        if (string.IsNullOrEmpty(DayTimePhoneNumber) || string.IsNullOrEmpty(EmailAddress) || string.IsNullOrEmpty(MaintenanceLocation)
            || string.IsNullOrEmpty(Description))
        {
            AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Resource.AllFieldsAreRequired, Resource.OK);
            return false;
        }
        if (DayTimePhoneNumber.Length != 12)
        {
            AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Resource.IncorrectPhoneNumber, Resource.OK);
            return false;
        }
        if (!EmailValidation.IsValid(EmailAddress))
        {
            AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Resource.IncorrectEmailAddress, Resource.OK);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Re-queries every command, including the attachment, menu and back commands from the base
    /// class, so bound buttons follow the flag.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)TrackingCommand).ChangeCanExecute();
        ((Command)CustomerServiceCallCommand).ChangeCanExecute();
        ((Command)CancelCommand).ChangeCanExecute();
        ((Command)SubmitCommand).ChangeCanExecute();
        ((Command)FileAddCommand).ChangeCanExecute();
        ((Command)PickPhotoCommand).ChangeCanExecute();
        ((Command)TakePhotoCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
    }

    /// <summary>
    /// Active when either variant is on; otherwise back to the landing page.
    /// </summary>
    private async void CheckCommunityFeature()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        // The false argument is passed as is to the feature refresh.
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_community, false);
        IsBusy = false;
        CanExecuteCommands(true);
        var features = CommunityFeaturesHelper.FeaturesData;
        // A missing SharePoint feature counts as off, which hides the history command.
        IsHistoryCommandVisible = features.GetFeatureById(Constants.MaintenanceRequest_SPMenuFeature)?.IsActive == true;
        // Neither variant on: the check itself goes back to the landing page.
        if (IsHistoryCommandVisible || features.CheckIsCommunityFeatureActive(Constants.MaintenanceRequest_EmailMenuFeature))
            FillContacts(_community);
    }
}
