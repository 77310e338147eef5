/*
 * Backs the add or edit form for a dwelling's guest pass. The constructor seeds names and dates
 * from an existing guest, then loads the pass types without waiting for them. Choosing a pass type
 * or a start date recomputes MaxEndDate and keeps EndDate between StartDate and MaxEndDate. Every
 * server call is built from Transport(), which carries the dwelling auth string and the community,
 * home and user ids, plus the guest id when editing. Save and revoke disable the commands while
 * they run, and Done either calls onSaved and goes back or shows the server's message.
 */
using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// Adds a guest pass for the household, or changes or revokes one. The end date may lie at most
/// the pass type's days after the start date, counting the start day.
/// </summary>
public class AddNewGuestViewModel : BaseViewModel
{
    public class PassType
    {
        public string PassTypeID { get; set; }
        public string Name { get; set; }
        public int DaysPermitted { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>
    /// Upper bound used when nothing limits the pass length: no pass type is selected, or its
    /// DaysPermitted is not positive.
    /// </summary>
    static readonly DateTime NoMaxDate = new DateTime(2100, 12, 31);

    private readonly GuestPassesViewModel.DwellingCommunityData _data;
    private readonly Action _onSaved;
    private readonly string _authString;
    private readonly Guest _guest;

    private List<PassType> _passTypes = new List<PassType>();
    private PassType _selectedPassType;
    private string _firstName;
    private string _lastName;
    private DateTime _startDate;
    private DateTime _endDate;
    private DateTime _minEndDate;
    /// <summary>
    /// Unbounded until a pass type is loaded and selected.
    /// </summary>
    private DateTime _maxEndDate = NoMaxDate;
    private string _guestEmail;

    public AddNewGuestViewModel(GuestPassesViewModel.DwellingCommunityData data, bool isAddNew, Action onSaved, Community community, string dwellingAuthString, Guest guest = null)
    {
        // Both commands are enabled only while _canExecuteCommands is true, and CanExecuteCommands
        // toggles that flag around each server call.
        PostGuestCommand = new Command(PostGuest, () => _canExecuteCommands);
        DeleteGuestCommand = new Command(DeleteGuest, () => _canExecuteCommands);

        _data = data;
        _onSaved = onSaved;
        _authString = dwellingAuthString;
        _guest = guest;

        IsAddNewGuest = isAddNew;
        ActionHeader = isAddNew ? Resource.AddGuest : "Edit Guest";
        MinDate = DateTime.Today;

        if (guest != null)
        {
            FirstName = guest.FirstName;
            LastName = guest.LastName;
            GuestEmail = guest.Email;
            // If an existing guest's start date lies in the past, MinDate is lowered to that day
            // so the stored start stays selectable. A null StartDate compares false here, so
            // .Value is reached only when it has a value.
            if (guest.StartDate < MinDate)
                MinDate = guest.StartDate.Value.Date;
        }
        // Order matters. The StartDate setter sets MinEndDate and recomputes MaxEndDate, and it
        // lifts the still-default EndDate to the start. The next line then sets the real end date.
        // A new guest gets today for both dates.
        StartDate = guest?.StartDate?.Date ?? MinDate;
        EndDate = guest?.EndDate?.Date ?? StartDate;

        LoadPassTypes();
    }

    public ICommand PostGuestCommand { get; protected set; }
    public ICommand DeleteGuestCommand { get; protected set; }

    public string ActionHeader { get; }
    public bool IsAddNewGuest { get; }
    public bool IsEditNewGuest => !IsAddNewGuest;
    public DateTime MinDate { get; }

    /// <summary>
    /// The pass type picker is shown only once at least one type has loaded.
    /// </summary>
    public bool IsAccountsVisible => PassTypes.Count > 0;

    public List<PassType> PassTypes
    {
        get => _passTypes;
        set
        {
            SetProperty(ref _passTypes, value);
            OnPropertyChanged(nameof(IsAccountsVisible));
        }
    }

    public PassType SelectedPassType
    {
        get => _selectedPassType;
        set
        {
            SetProperty(ref _selectedPassType, value);
            UpdateMaxEndDate();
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

    public DateTime StartDate
    {
        get => _startDate;
        set
        {
            SetProperty(ref _startDate, value);
            MinEndDate = value;
            UpdateMaxEndDate();
            // Pulls EndDate forward so it never falls before the start.
            if (EndDate < value)
                EndDate = value;
        }
    }

    public DateTime EndDate
    {
        get => _endDate;
        set => SetProperty(ref _endDate, value);
    }

    public DateTime MinEndDate
    {
        get => _minEndDate;
        set => SetProperty(ref _minEndDate, value);
    }

    public DateTime MaxEndDate
    {
        get => _maxEndDate;
        set => SetProperty(ref _maxEndDate, value);
    }

    public string GuestEmail
    {
        get => _guestEmail;
        set => SetProperty(ref _guestEmail, value);
    }

    private void UpdateMaxEndDate()
    {
        // DaysPermitted counts the start day. For example, a start of 1 March with 3 days gives a
        // maximum end of 3 March (1 March plus 2 days). With a null pass type the comparison is
        // false, so the end is open up to NoMaxDate.
        MaxEndDate = SelectedPassType?.DaysPermitted > 0 ? StartDate.AddDays(SelectedPassType.DaysPermitted - 1) : NoMaxDate;
        // Clamps an end date that the new limit has made too late.
        if (EndDate > MaxEndDate)
            EndDate = MaxEndDate;
    }

    private GuestDataTransport Transport() => new GuestDataTransport
    {
        AuthString = _authString,
        CommunityId = _data.DLCommunityId,
        HomeId = _data.DLHomeId,
        UserId = _data.DLUserId,
        GuestId = _guest?.GuestID
    };

    private async void LoadPassTypes()
    {
        // Without a connection or dwelling data, PassTypes stays empty and the picker stays
        // hidden.
        if (!Conn || _data == null)
            return;

        CanExecuteCommands(false);
        IsBusy = true;
        var response = await new RestManager().GetDwPassTypes(Transport());
        if (response.StatusCode == HttpStatusCode.OK)
        {
            PassTypes = JsonConvert.DeserializeObject<List<PassType>>(await response.Content.ReadAsStringAsync());
            // When editing, this reselects the guest's own pass type; otherwise, or if that type
            // is no longer offered, it picks the first one. On a non-OK status the list is left as
            // it was, but the commands are still re-enabled below.
            SelectedPassType = PassTypes.FirstOrDefault(x => x.PassTypeID == _guest?.PassTypeID) ?? PassTypes.FirstOrDefault();
        }
        CanExecuteCommands(true);
        IsBusy = false;
    }

    private async void PostGuest()
    {
        if (!Conn)
            return;

        // Both names need non-whitespace text; the email is optional and is only trimmed.
        if (string.IsNullOrWhiteSpace(FirstName) || string.IsNullOrWhiteSpace(LastName) || _data == null)
        {
            await AlertMessageHelper.ShowAlert("", Resource.FillUpForm, Resource.OK);
            return;
        }

        CanExecuteCommands(false);
        IsBusy = true;
        var transport = Transport();
        transport.GuestInfo = new PostGuestInfo
        {
            PassTypeID = SelectedPassType?.PassTypeID,
            FirstName = FirstName.Trim(),
            LastName = LastName.Trim(),
            StartDate = StartDate.ToString("yyyy-MM-dd"),
            EndDate = EndDate.ToString("yyyy-MM-dd"),
            Email = GuestEmail?.Trim()
        };
        var response = await new RestManager().PostDwGuest(transport);
        CanExecuteCommands(true);
        IsBusy = false;

        await Done(response);
    }

    private async void DeleteGuest()
    {
        // This only asks for confirmation; RevokeGuest runs when the user answers Yes.
        if (Conn)
            await AlertMessageHelper.ShowAlertWithAction("", $"Revoke the guest pass of {_guest.FirstName} {_guest.LastName}?",
                Resource.Yes, Resource.No, RevokeGuest, null);
    }

    private async void RevokeGuest()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        var response = await new RestManager().RevokeDwGuest(Transport());
        CanExecuteCommands(true);
        IsBusy = false;

        await Done(response);
    }

    /// <summary>Success refreshes the guest list and goes back; otherwise the server's reason is shown.</summary>
    private async Task Done(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
        {
            _onSaved();
            await NavigationManager.NavigateBack();
        }
        else
        {
            // An empty response body falls back to a generic error message.
            var message = await response.Content.ReadAsStringAsync();
            await AlertMessageHelper.ShowAlert("", string.IsNullOrEmpty(message) ? "An error occurred while sending the request. Please try again later." : message, Resource.OK);
        }
    }

    private void CanExecuteCommands(bool value)
    {
        // Besides this form's two commands, it also re-evaluates the base class's back and menu
        // commands.
        _canExecuteCommands = value;
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)PostGuestCommand).ChangeCanExecute();
        ((Command)DeleteGuestCommand).ChangeCanExecute();
    }
}
