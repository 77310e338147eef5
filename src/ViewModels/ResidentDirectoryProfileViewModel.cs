/*
 * Loads, edits and saves the signed-in user's resident directory listing for one community at a
 * time. The community comes from the list given to the constructor. Choosing another one fetches
 * its listing through GetProfileData, which replaces the whole profile object that every text and
 * switch property reads and writes. Text fields change only through the popup dialogs opened by
 * EditField. Submit posts that same profile object, runs the caller's callback and goes back, and
 * every command is turned off through the shared _canExecuteCommands flag while a server call
 * runs.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using Mopups.Events;
using Mopups.Services;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// The user's own listing in the resident directory of the picked community: what it shows and
/// which fields other residents see. Save stores it and reloads the directory.
/// </summary>
public class ResidentDirectoryProfileViewModel : BaseViewModel
{
    /// <summary>
    /// Runs once after a successful save, before the page navigates back.
    /// </summary>
    private readonly Action _onSaved;
    private ObservableCollection<Community> _communities;
    private Community _selectedCommunity;
    /// <summary>
    /// Starts blank so bindings have an object to read before the first load; GetProfileData
    /// replaces this object rather than filling it in.
    /// </summary>
    private ResidentDirectoryProfile _profile = new ResidentDirectoryProfile();
    private bool _noProfileData;

    public ResidentDirectoryProfileViewModel(List<Community> communities, long selectedCommunityId, Action onSaved)
    {
        // Every command shares one can-execute test, so CanExecuteCommands switches them all
        // together. The last argument picks the masked phone dialog for the two phone fields.
        EditNicknameCommand = new Command(() => EditField("Nickname", Nickname, x => Nickname = x, false), () => _canExecuteCommands);
        EditEmailCommand = new Command(() => EditField("Email", Email, x => Email = x, false), () => _canExecuteCommands);
        EditCellPhoneCommand = new Command(() => EditField("Cell Phone", CellPhone, x => CellPhone = x, true), () => _canExecuteCommands);
        EditHomePhoneCommand = new Command(() => EditField("Home Phone", HomePhone, x => HomePhone = x, true), () => _canExecuteCommands);
        CancelCommand = new Command(Back, () => _canExecuteCommands);
        SubmitCommand = new Command(Submit, () => _canExecuteCommands);

        _onSaved = onSaved;
        Communities = new ObservableCollection<Community>(communities);
        // Set without the setter: the caller loads the first profile through GetProfileData.
        _selectedCommunity = Communities.FirstOrDefault(x => x.Id == selectedCommunityId) ?? Communities[0];
    }

    public ICommand EditNicknameCommand { get; protected set; }
    public ICommand EditEmailCommand { get; protected set; }
    public ICommand EditCellPhoneCommand { get; protected set; }
    public ICommand EditHomePhoneCommand { get; protected set; }
    public ICommand CancelCommand { get; protected set; }
    public ICommand SubmitCommand { get; protected set; }


    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    public Community SelectedCommunity
    {
        get => _selectedCommunity;
        set
        {
            // Picking the current community again does nothing. A real change raises Community so
            // the shown name follows, then fetches that community's listing.
            if (_selectedCommunity != value)
            {
                SetProperty(ref _selectedCommunity, value);
                OnPropertyChanged(nameof(Community));
                LoadProfile();
            }
        }
    }

    public string Community => SelectedCommunity.Name;

    /// <summary>
    /// True only when the list holds two or more communities; a single community gives false.
    /// </summary>
    public bool ArrowIsVisible => Communities.Count > 1;

    public bool NoProfileData
    {
        get => _noProfileData;
        set => SetProperty(ref _noProfileData, value);
    }

    /// <summary>
    /// Name and Address come from the server and have no setters, so the user cannot change them
    /// here.
    /// </summary>
    public string Name => _profile.Name;
    public string Address => _profile.Address;

    /// <summary>
    /// These properties keep no field of their own: they read and write the current _profile, so
    /// edits land in the object Submit sends, and replacing _profile needs a separate change notice
    /// for each of them.
    /// </summary>
    public string Nickname
    {
        get => _profile.Nickname;
        set { _profile.Nickname = value; OnPropertyChanged(); }
    }

    public string Email
    {
        get => _profile.Email;
        set { _profile.Email = value; OnPropertyChanged(); }
    }

    public string CellPhone
    {
        get => _profile.CellPhone;
        set { _profile.CellPhone = value; OnPropertyChanged(); }
    }

    public string HomePhone
    {
        get => _profile.HomePhone;
        set { _profile.HomePhone = value; OnPropertyChanged(); }
    }

    public bool IsListing
    {
        get => _profile.IsListing;
        set { _profile.IsListing = value; OnPropertyChanged(); }
    }

    public bool IsEmail
    {
        get => _profile.IsEmail;
        set { _profile.IsEmail = value; OnPropertyChanged(); }
    }

    public bool IsCellPhone
    {
        get => _profile.IsCellPhone;
        set { _profile.IsCellPhone = value; OnPropertyChanged(); }
    }

    public bool IsHomePhone
    {
        get => _profile.IsHomePhone;
        set { _profile.IsHomePhone = value; OnPropertyChanged(); }
    }

    /// <summary>False when the server holds no listing of the user in the picked community.</summary>
    public async Task<bool> GetProfileData()
    {
        var response = await new RestManager().GetResidentDirectoryProfile(SelectedCommunity);
        // Any status other than OK counts as no listing, not just a not-found answer, and a blank
        // profile takes its place.
        NoProfileData = response.StatusCode != HttpStatusCode.OK;
        _profile = NoProfileData
            ? new ResidentDirectoryProfile()
            : JsonConvert.DeserializeObject<ResidentDirectoryProfile>(await response.Content.ReadAsStringAsync());

        // The profile object was swapped as a whole, so each property that reads it must be
        // announced again for the page to refresh.
        foreach (var name in new[] { nameof(Name), nameof(Address), nameof(Nickname), nameof(Email), nameof(CellPhone), nameof(HomePhone),
                     nameof(IsListing), nameof(IsEmail), nameof(IsCellPhone), nameof(IsHomePhone) })
            OnPropertyChanged(name);
        return !NoProfileData;
    }

    private async void LoadProfile()
    {
        // When offline, nothing is fetched and the previous community's values stay on screen.
        if (Conn)
        {
            // Commands stay off for the whole fetch, so no edit or save runs against a profile
            // that is about to be replaced.
            CanExecuteCommands(false);
            IsBusy = true;
            await GetProfileData();
            IsBusy = false;
            CanExecuteCommands(true);
        }
    }

    /// <summary>
    /// The input popup returns once it is shown, so the answer is taken when it closes; a
    /// cancelled popup changes nothing.
    /// </summary>
    private async void EditField(string title, string value, Action<string> setValue, bool isPhone)
    {
        // The dialog writes the user's text and IsCancel into this object, which is read only when
        // the popup closes.
        var input = new AlertMessageHelper.TransferInfoClass { Title = title, EnteredString = value };
        if (isPhone)
            await AlertMessageHelper.ShowInputMaskedStringDialog(input);
        else
            await AlertMessageHelper.ShowInputStringDialog(input);

        // Taken right after the show call, the top of the popup stack is the dialog just opened,
        // which lets the handler ignore other popups closing.
        var popup = MopupService.Instance.PopupStack[^1];
        EventHandler<PopupNavigationEventArgs> popped = null;
        // The handler removes itself on the first matching close, so each edit subscribes only
        // once. The entered text is trimmed before the setter writes it into the profile.
        popped = (s, e) =>
        {
            if (e.Page != popup)
                return;
            MopupService.Instance.Popped -= popped;
            if (!input.IsCancel)
                setValue(input.EnteredString?.Trim());
        };
        MopupService.Instance.Popped += popped;
    }

    private async void Submit()
    {
        if (!Conn)
            return;

        // Commands come back on before the result is handled, so a failed save can be retried
        // straight away.
        CanExecuteCommands(false);
        IsBusy = true;
        var response = await new RestManager().SaveResidentDirectoryProfile(SelectedCommunity, _profile);
        IsBusy = false;
        CanExecuteCommands(true);

        if (response.IsSuccessStatusCode)
        {
            // The callback runs before navigation, so the caller can refresh the directory while
            // this page closes.
            _onSaved();
            await NavigationManager.NavigateBack();
        }
        else
        {
            var message = await response.Content.ReadAsStringAsync();
            // A non-empty response body is shown as the server's own message; an empty one falls
            // back to the generic text.
            await AlertMessageHelper.ShowAlert("", string.IsNullOrEmpty(message) ? "The profile could not be saved. Please try again later." : message, Resource.OK);
        }
    }

    private void CanExecuteCommands(bool value)
    {
        // The inherited Back and Menu commands share the flag, so they are refreshed too. Without
        // ChangeCanExecute, bound buttons would keep their old enabled state.
        _canExecuteCommands = value;
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)EditNicknameCommand).ChangeCanExecute();
        ((Command)EditEmailCommand).ChangeCanExecute();
        ((Command)EditCellPhoneCommand).ChangeCanExecute();
        ((Command)EditHomePhoneCommand).ChangeCanExecute();
        ((Command)CancelCommand).ChangeCanExecute();
        ((Command)SubmitCommand).ChangeCanExecute();
    }
}
