/*
 * Collects an entry access request (an item such as a gate code or pool key, plus phone and email)
 * for one of the user's communities. The constructor picks the stored community, or else the first
 * one. That assignment saves the choice and starts a feature check. The check either fills the
 * contact fields or sends the user back to the landing page. Submit validates the fields and posts
 * the request through RestManager. Attach opens a file list whose callback writes the chosen names
 * into Attachments. All three commands share one enable flag, which CanExecuteCommands sets and
 * announces.
 */
using PelraNor.Data;
using PelraNor.Helpers;
using System.Windows.Input;
using PelraNor.Models;
using PelraNor.Services;
using PelraNor.Views;
using Newtonsoft.Json;
using PelraNor.Localization;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using System;
using PelraNor.Behaviours;
using static PelraNor.Helpers.ResidentDirectoryProfileHelper;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;

namespace PelraNor.ViewModels;

public class EntryAccessRequestViewModel : FormBaseViewModel
{
    private string _busyIndicatorText = "";

    private ObservableCollection<Community>? _communities;

    private Community _community;

    private string? _attachments;
    private string? _dayTimePhoneNumber;

    private string? _description;

    private string? _emailAddress;

    private bool _isAgree;

    private string _userId;

    #region NonComplianceProperties
    public string NonComplianceZip { get; set; } = "";
    private string _address = "";
    private string _city = "";
    private string _state = "";
    private string? _selectedEntryAccessItem;
    private DateTime? _startDate;
    #endregion

    public EntryAccessRequestViewModel()
    {
        // Each command's predicate reads the same _canExecuteCommands flag, so availability
        // changes only when CanExecuteCommands sets the flag and raises ChangeCanExecute.
        CancelCommand = new Command(Back, () => _canExecuteCommands);
        SubmitCommand = new Command(Submit, () => _canExecuteCommands);
        AttachCommand = new Command(Attach, () => _canExecuteCommands);

        IsAgree = false;

        // Commands start disabled; CheckCommunityFeature turns them back on after its feature
        // refresh.
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);

        // Matches the stored community by Id and otherwise falls back to the first entry, so an
        // empty Communities list throws here. The setter then starts the asynchronous feature
        // check while the constructor is still running.
        SelectedCommunity = Communities.FirstOrDefault(x=>x.Id==PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];   
    }

    #region commands

    public ICommand CancelCommand { get; protected set; }

    public ICommand SubmitCommand { get; protected set; }

    public ICommand AttachCommand { get; protected set; }

    #endregion

    #region Properites

    public string BusyIndicatorText
    {
        get => _busyIndicatorText;
        set => SetProperty(ref _busyIndicatorText, value, "BusyIndicatorText");
    }

    public Community SelectedCommunity
    {
        get => _community;
        set
        {
            // Assigning the same value skips the save and the feature check; value.Role is read
            // next, so a null community throws.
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
    /// Reads SelectedCommunity.Name, so it needs a selected community.
    /// </summary>
    public string Community => SelectedCommunity.Name;

    /// <summary>
    /// Computed on every read and never announced, so the view picks up a changed count only when
    /// it re-reads this property.
    /// </summary>
    public bool ArrowIsVisible => Communities.Count > 1;

    public ObservableCollection<Community>? Communities
    {
        get => _communities;
        set
        {
            if (_communities == value) return;
            _communities = value;
            OnPropertyChanged("Communities");
        }
    }

    public string? DayTimePhoneNumber
    {
        get => _dayTimePhoneNumber;
        set
        {
            if (_dayTimePhoneNumber == value) return;
            _dayTimePhoneNumber = value;
            OnPropertyChanged("DayTimePhoneNumber");
        }
    }

    public string? Description
    {
        get => _description;
        set
        {
            if (_description == value) return;
            _description = value;
            OnPropertyChanged("Description");
        }
    }

    public string? EmailAddress
    {
        get => _emailAddress;
        set
        {
            if (_emailAddress == value) return;
            _emailAddress = value;
            OnPropertyChanged("EmailAddress");
        }
    }

    /// <summary>
    /// Raises the change notification even when the value is unchanged.
    /// </summary>
    public bool IsAgree
    {
        get => _isAgree;
        set
        {
            _isAgree = value;
            OnPropertyChanged("IsAgree");
        }
    }

    public string? Attachments
    {
        get => _attachments;
        set
        {
            if (_attachments == value) return;
            _attachments = value;
            OnPropertyChanged("Attachments");
        }
    }

    public string ComplianceConcernPhoneNumber => Constants.ComplianceConcernPhoneNumber;

    public string NonComplianceAddress
    {
        get => _address;
        set => SetProperty(ref _address, value, "NonComplianceAddress");
    }

    public string NonComplianceCity
    {
        get => _city;
        set => SetProperty(ref _city, value, "NonComplianceCity");
    }

    public string NonComplianceState
    {
        get => _state;
        set => SetProperty(ref _state, value, "NonComplianceState");
    }

    public string? SelectedEntryAccessItem
    {
        get => _selectedEntryAccessItem;
        set => SetProperty(ref _selectedEntryAccessItem, value, "SelectedEntryAccessItem");
    }
    /// <summary>
    /// Builds a new list on each read; the selected entry is kept as a string in
    /// SelectedEntryAccessItem.
    /// </summary>
    public List<string> EntryAccessItems => new()
    {
        "Gate Code",
        "Gate Remote",
        "Pedestrian Gate Key",
        "Pool Key",
        "Other"
    };

    public DateTime? StartDate
    {
        get => _startDate;
        set => SetProperty(ref _startDate, value, "StartDate");
    }
    /// <summary>
    /// A plain property with no change notification.
    /// </summary>
    public DateTime? DueDate { get; set; }

    #endregion

    #region public methods

    /// <summary>
    /// When connected, fetches the directory email and phone with commands disabled and the busy
    /// flag on. Offline, it uses the stored email and the community phone with parentheses removed,
    /// so "(555) 123-4567" becomes "555 123-4567".
    /// </summary>
    private async void FillContacts(Community community)
    {
        if (Conn)
        {
            IsBusy=true;
            CanExecuteCommands(false);
            ResidentDirectoryContactInformation contacts = await ResidentDirectoryProfileHelper.GetResidentDirectoryContacts(community);
            EmailAddress = contacts.Email;
            DayTimePhoneNumber = contacts.Phone;
            CanExecuteCommands(true);
            IsBusy=false;
        }
        else
        {
            EmailAddress = PropertiesManager.GetValue<string>("Email");
            DayTimePhoneNumber = community?.Phone?.Replace("(", "").Replace(")", "");
        }
    }

    #endregion

    #region private methods

    /// <summary>
    /// Does nothing when offline. Commands stay disabled and busy stays on for the whole call. They
    /// are restored at the end whether validation passed or the request failed.
    /// </summary>
    private async void Submit()
    {
        if(Conn)
        {
            CanExecuteCommands(false);
            IsBusy = true;
            if (ModelIsValid())
            {
                _community = SelectedCommunity;
                // The user id is stored as a long and sent as its string form.
                _userId = PropertiesManager.GetValue<long>("UserId").ToString();
                BusyIndicatorText = "Submitting. This operation might take some time to complete.";
                // Both dates are computed here and not taken from StartDate or DueDate. A submit
                // at any time on day D sends a start of D at 00:00 and a due time of D plus one
                // day plus 1439 minutes, which is 23:59 on the next day.
                var res = await new RestManager().EntryAccessRequest(new EntryAccessRequest()
                {
                    Community = _community,
                    UserId = _userId,
                    DaytimePhone = DayTimePhoneNumber,
                    EmailAddress = EmailAddress,
                    Description = Description,
                    StartDate = DateTime.Now.Date,
                    DueDate= DateTime.Now.Date.AddDays(1).AddMinutes(1439),
                    SelectedEntryAccessitem = SelectedEntryAccessItem
                });
                if (res.IsSuccessStatusCode)
                {
                    // The rate prompt runs in the alert's close action after a 200 ms delay, and
                    // the page then returns to the existing landing page.
                    await AlertMessageHelper.ShowAlertWithAction("", Resource.EntryAccessRequestSubmitted, Resource.Close, async () =>
                    {
                        await Task.Delay(200);
                        RateHelper.ShowRateDialogIfNeed();
                    });
                    NavigationManager.GoToExistingLandingPage();
                }
                else
                {
                    // The error alert appears only if the device is still connected after the
                    // failed response.
                    if (Conn)
                        await AlertMessageHelper.ShowAlert("", "An error occurred while sending the request. Please try again later.", Resource.OK);
                }
            }
            IsBusy = false;
            CanExecuteCommands(true);
        }
    }
    /// <summary>
    /// Opens the file list with the current Files and RefreshFilesList as its callback. Commands
    /// are disabled and re-enabled around the NavigateTo call only, not for as long as that page is
    /// open.
    /// </summary>
    private void Attach()
    {
        if(Conn)
        {
            CanExecuteCommands(false);
            NavigationManager.NavigateTo(new NavigationPage(new FilesListPage(new FilesListViewModel(Files,RefreshFilesList,true))));
            CanExecuteCommands(true);
        }
    }
    /// <summary>
    /// Joins the file names one per line. For files a.pdf and b.jpg the result is "a.pdf", a
    /// newline, then "b.jpg", because TrimEnd strips the trailing newline characters. An empty list
    /// gives an empty string. Files is replaced only while connected.
    /// </summary>
    private void RefreshFilesList(ObservableCollection<LocalFile> files)
    {
        if(Conn)
        {
            Attachments=string.Empty;
            foreach (var file in files)
            {
                Attachments += file.Name + Environment.NewLine;
            }
            Attachments = Attachments.TrimEnd(Environment.NewLine.ToCharArray());
            Files = files;
        }
    }

    /// <summary>
    /// Checks run in order and stop at the first failure, each showing its own alert without
    /// awaiting it. Phone, email and the selected item are required, but Description is not.
    /// </summary>
    private bool ModelIsValid()
    {
        if (string.IsNullOrEmpty(DayTimePhoneNumber) || string.IsNullOrEmpty(EmailAddress) || string.IsNullOrEmpty(SelectedEntryAccessItem))
        {
             AlertMessageHelper.ShowAlertWithoutTask(string.Empty, Resource.AllFieldsAreRequired, Resource.OK);
            return false;
        }
        // The phone must be exactly 12 characters, as in "555-123-4567"; its contents are not
        // checked.
        if (DayTimePhoneNumber.Length!=12)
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
    /// Raises ChangeCanExecute on five commands, including the base class's ShowMenuCommand and
    /// BackCommand, so bound controls re-query their predicates.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)CancelCommand).ChangeCanExecute();
        ((Command)SubmitCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)AttachCommand).ChangeCanExecute();
    }
    /// <summary>
    /// Reads _community, which the setter assigns before calling this method. A missing or inactive
    /// entry access feature clears the navigation stack and opens a new landing page; otherwise the
    /// contact fields are filled.
    /// </summary>
    private async void CheckCommunityFeature()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_community, false);

        IsBusy = false;
        CanExecuteCommands(true);
        var feature = CommunityFeaturesHelper.FeaturesData.GetFeatureById(Constants.EntryAccessRequestMenuFeature);
        if (feature != null && feature.IsActive)
        {
            FillContacts(_community);
        }
        else
        {
            NavigationManager.ClearNavigationStack();
            NavigationManager.NavigateTo(new NavigationPage(new LandingPage()));
        }
    }

    #endregion
}
