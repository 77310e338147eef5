/*
 * Shows and edits the contact details on file for one community. The constructor disables commands
 * and selects the stored community, or else the first one. The SelectedCommunity setter saves the
 * choice and calls CheckCommunityFeature. That method refreshes the feature flags and, if the
 * contact-change feature is on and the device is connected, calls LoadContactInfo to fill the
 * fields. Submit runs ModelIsValid before posting, and every async path brackets its work with
 * CanExecuteCommands(false) and CanExecuteCommands(true).
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Behaviours;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels;

/// <summary>
/// View model for the contact info change form: shows the phones, e-mail and mailing address the
/// server has on file for the selected community, and saves the changes.
/// </summary>
public class ChangeofAddressViewModel : BaseViewModel
{
    private ObservableCollection<Community> _communities;
    private Community _community;
    private string _dayTimePhoneNumber;
    private string _cellPhone;
    private string _emailAddress;
    private string _newOwnerAddress;
    private string _newOwnerAddress2;
    private string _newCity;
    private string _newState;
    private string _newZip;
    private bool _isSubmitButtonVisible;

    public ICommand CancelCommand { get; protected set; }
    public ICommand SubmitCommand { get; protected set; }

    public ChangeofAddressViewModel()
    {
        CancelCommand = new Command(Back, () => _canExecuteCommands);
        SubmitCommand = new Command(Submit, () => _canExecuteCommands);

        // Disabled before the selection below, because selecting starts the asynchronous feature
        // check and load.
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Falls back to Communities[0], so this needs at least one community in the list.
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    public Community SelectedCommunity
    {
        get => _community;
        set
        {
            // Picking the same object again returns here, so no reload happens.
            if (_community == value) return;
            _community = value;
            OnPropertyChanged("SelectedCommunity");
            OnPropertyChanged("Community");
            // Saving the community and its role lets other screens start from the same selection.
            PropertiesManager.SetValue("Community", value);
            PropertiesManager.SetValue("Role", value.Role);
            CheckCommunityFeature();
        }
    }

    public string Community => SelectedCommunity.Name;

    /// <summary>
    /// The picker arrow shows only when there is more than one community to choose from.
    /// </summary>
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

    public string CellPhone
    {
        get => _cellPhone;
        set => SetProperty(ref _cellPhone, value);
    }

    public string EmailAddress
    {
        get => _emailAddress;
        set => SetProperty(ref _emailAddress, value);
    }

    public string NewOwnerAddress
    {
        get => _newOwnerAddress;
        set => SetProperty(ref _newOwnerAddress, value);
    }

    public string NewOwnerAddress2
    {
        get => _newOwnerAddress2;
        set => SetProperty(ref _newOwnerAddress2, value);
    }

    public string NewCity
    {
        get => _newCity;
        set => SetProperty(ref _newCity, value);
    }

    public string NewState
    {
        get => _newState;
        set => SetProperty(ref _newState, value);
    }

    public string NewZip
    {
        get => _newZip;
        set => SetProperty(ref _newZip, value);
    }

    /// <summary>Save shows once what is on file has loaded.</summary>
    public bool IsSubmitButtonVisible
    {
        get => _isSubmitButtonVisible;
        set => SetProperty(ref _isSubmitButtonVisible, value);
    }

    private async void LoadContactInfo()
    {
        IsBusy = true;
        CanExecuteCommands(false);
        // Save stays hidden until a load succeeds, so there is nothing to submit over data that
        // was never loaded.
        IsSubmitButtonVisible = false;
        var response = await new RestManager().GetContactInfo(SelectedCommunity);
        if (response.IsSuccessStatusCode)
        {
            var info = JsonConvert.DeserializeObject<ChangeofAddress>(await response.Content.ReadAsStringAsync());
            DayTimePhoneNumber = info.DaytimePhone;
            CellPhone = info.CellPhone;
            EmailAddress = info.EmailAddress;
            NewOwnerAddress = info.NewAddress;
            NewOwnerAddress2 = info.NewAddress2;
            NewCity = info.NewCity;
            NewState = info.NewState;
            NewZip = info.NewZip;
            IsSubmitButtonVisible = true;
        }
        else
            await AlertMessageHelper.ShowAlert("", Resource.NoDataForUser, Resource.OK);
        // Reached on both branches, so commands come back on after success or failure.
        CanExecuteCommands(true);
        IsBusy = false;
    }

    private async void Submit()
    {
        if (Conn)
        {
            CanExecuteCommands(false);
            IsBusy = true;
            // When validation fails, no request is sent, but the lines below still re-enable
            // commands.
            if (ModelIsValid())
            {
                var response = await new RestManager().ChangeofAddress(new ChangeofAddress
                {
                    Community = SelectedCommunity,
                    UserId = PropertiesManager.GetValue<long>("UserId").ToString(),
                    DaytimePhone = DayTimePhoneNumber,
                    CellPhone = CellPhone,
                    EmailAddress = EmailAddress,
                    NewAddress = NewOwnerAddress,
                    NewAddress2 = NewOwnerAddress2,
                    NewCity = NewCity,
                    NewState = NewState,
                    NewZip = NewZip
                });
                if (response.IsSuccessStatusCode)
                {
                    await AlertMessageHelper.ShowAlert("", Resource.ContactInfoChangeSubmitted, Resource.OK);
                    // On success the user is returned to the landing page.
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

    /// <summary>
    /// E-mail and the mailing address are required; a phone, when given, must be complete.
    /// </summary>
    private bool ModelIsValid()
    {
        if (string.IsNullOrEmpty(EmailAddress) || string.IsNullOrEmpty(NewOwnerAddress) || string.IsNullOrEmpty(NewCity)
            || string.IsNullOrEmpty(NewState) || string.IsNullOrEmpty(NewZip))
        {
            // The alert is not awaited, so validation returns false right away while the message
            // shows.
            AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Resource.AllFieldsAreRequired, Resource.OK);
            return false;
        }
        // Each phone is optional, but a non-empty one must be exactly 12 characters long. A
        // 12-character value passes, an 11-character value fails, and an empty one is skipped.
        if (new[] { DayTimePhoneNumber, CellPhone }.Any(phone => !string.IsNullOrEmpty(phone) && phone.Length != 12))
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
        ((Command)CancelCommand).ChangeCanExecute();
        ((Command)SubmitCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
    }

    private async void CheckCommunityFeature()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        // The features must be refreshed for this community before the check below reads them.
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_community, false);
        IsBusy = false;
        CanExecuteCommands(true);
        // Contact info loads only when the feature is active and there is a connection. Otherwise
        // the fields stay empty and Save stays hidden.
        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.ContactInfoChangeMenuFeature) && Conn)
            LoadContactInfo();
    }
}
