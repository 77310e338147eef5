/*
 * Collects a compliance concern and sends it with attachments taken from the Files of
 * FormBaseViewModel. Choosing a community refreshes its features in CheckCommunityFeature. That
 * step decides between the SharePoint variant (agreement and history shown) and the e-mail
 * variant, and prefills phone and e-mail from the resident directory when either is on. Submit
 * validates, posts, then shows a confirmation before returning to the landing page. Commands,
 * including the base class's file and photo commands, are switched together through
 * CanExecuteCommands.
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
/// View model for the compliance concern form: contact details, the address of the concern, a
/// description and attachments. The SharePoint variant also asks for the agreement and keeps a
/// history.
/// </summary>
public class ComplianceConcernViewModel : FormBaseViewModel
{
    private ObservableCollection<Community> _communities;
    private Community _community;
    private string _dayTimePhoneNumber;
    private string _emailAddress;
    /// <summary>
    /// Address fields start empty rather than null. City, state and zip are not validated, so they
    /// are sent as empty strings if left untouched.
    /// </summary>
    private string _address = "";
    private string _city = "";
    private string _state = "";
    private string _zip = "";
    private string _description;
    private bool _isAgree;
    private bool _complianceFull;

    public ICommand TrackingCommand { get; protected set; }
    public ICommand CancelCommand { get; protected set; }
    public ICommand SubmitCommand { get; protected set; }

    public ComplianceConcernViewModel()
    {
        // Opens the concern tracking page inside a new NavigationPage.
        TrackingCommand = new Command(() => NavigationManager.NavigateTo(new NavigationPage(new ConcernTrackingPage(false))), () => _canExecuteCommands);
        CancelCommand = new Command(Back, () => _canExecuteCommands);
        SubmitCommand = new Command(Submit, () => _canExecuteCommands);

        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    public Community SelectedCommunity
    {
        get => _community;
        set
        {
            if (_community == value) return;
            _community = value;
            OnPropertyChanged("SelectedCommunity");
            OnPropertyChanged("Community");
            // Saving the community and role keeps other screens on the same selection.
            PropertiesManager.SetValue("Community", value);
            PropertiesManager.SetValue("Role", value.Role);
            CheckCommunityFeature();
        }
    }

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

    public string NonComplianceAddress
    {
        get => _address;
        set => SetProperty(ref _address, value);
    }

    public string NonComplianceCity
    {
        get => _city;
        set => SetProperty(ref _city, value);
    }

    public string NonComplianceState
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    public string NonComplianceZip
    {
        get => _zip;
        set => SetProperty(ref _zip, value);
    }

    public string Description
    {
        get => _description;
        set => SetProperty(ref _description, value);
    }

    public bool IsAgree
    {
        get => _isAgree;
        set => SetProperty(ref _isAgree, value);
    }

    /// <summary>The SharePoint variant: the intro text, the agreement and the history show.</summary>
    public bool ComplianceFull
    {
        get => _complianceFull;
        set => SetProperty(ref _complianceFull, value);
    }

    /// <summary>
    /// Prefilled values replace anything already typed in those two fields. Without a connection
    /// nothing is filled.
    /// </summary>
    private async void FillContacts(Community community)
    {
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
            CanExecuteCommands(false);
            IsBusy = true;
            if (ModelIsValid())
            {
                var response = await new RestManager().ComplianceConcern(new ComplianceConcern
                {
                    Community = SelectedCommunity,
                    UserId = PropertiesManager.GetValue<long>("UserId").ToString(),
                    DaytimePhone = DayTimePhoneNumber,
                    EmailAddress = EmailAddress,
                    NonComplianceAddress = NonComplianceAddress,
                    NonComplianceCity = NonComplianceCity,
                    NonComplianceState = NonComplianceState,
                    NonComplianceZip = NonComplianceZip,
                    Description = Description,
                    Attachments = ToAttachments(Files)
                });
                if (response.IsSuccessStatusCode)
                {
                    // After the alert, the rating prompt runs after a 200 ms pause. The page then
                    // returns to the landing page.
                    await AlertMessageHelper.ShowAlertWithAction("", Resource.ComplianceConcernSubmitted, Resource.OK, async () =>
                    {
                        await Task.Delay(200);
                        RateHelper.ShowRateDialogIfNeed();
                    });
                    NavigationManager.GoToExistingLandingPage();
                }
                else if (Conn)
                {
                    await AlertMessageHelper.ShowAlert("", "An error occurred while sending the request. Please try again later.", Resource.OK);
                }
            }
            IsBusy = false;
            CanExecuteCommands(true);
        }
    }

    private bool ModelIsValid()
    {
        // Phone, e-mail, address and description are always required. The agreement is required
        // only in the SharePoint variant.
        if (string.IsNullOrEmpty(DayTimePhoneNumber) || string.IsNullOrEmpty(EmailAddress) || string.IsNullOrEmpty(NonComplianceAddress)
            || string.IsNullOrEmpty(Description) || (ComplianceFull && !IsAgree))
        {
            AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Resource.AllFieldsAreRequired, Resource.OK);
            return false;
        }
        // Unlike the contact info form, the phone here is required and must be exactly 12
        // characters long.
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

    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)TrackingCommand).ChangeCanExecute();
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
        // The features are refreshed for this community before the checks below read them.
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_community, false);
        IsBusy = false;
        CanExecuteCommands(true);
        var features = CommunityFeaturesHelper.FeaturesData;
        // A missing SharePoint feature yields null, which compares as not true, so both flags
        // become false.
        ComplianceFull = IsHistoryCommandVisible = features.GetFeatureById(Constants.ComplianceConcern_SPMenuFeature)?.IsActive == true;
        // Neither variant on: the check itself goes back to the landing page.
        if (ComplianceFull || features.CheckIsCommunityFeatureActive(Constants.ComplianceConcern_EmailMenuFeature))
            FillContacts(_community);
    }
}
