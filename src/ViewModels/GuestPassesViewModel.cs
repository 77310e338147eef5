/*
 * Shows the guest passes for one selected community, with search, paging and actions to add, edit
 * or email a guest. Choosing a community persists it, resets search and paging, and runs
 * CheckFeatureAvailable. That method loads the community's feature flags and, only when the
 * guest-pass feature is active, fetches an auth string and dwelling data before UpdateGuestPasses
 * downloads the guest list. The list is cached in _guestList, so search and paging make no request
 * and only rebuild FilteredGuestList through PopulateFilteredGuestList. Each request disables all
 * commands through CanExecuteCommands and sets IsBusy until it finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Services;
using PelraNor.Views;
using Mopups.Services;
using Newtonsoft.Json;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace PelraNor.ViewModels;

public class GuestPassesViewModel : BaseViewModel
{
    /// <summary>
    /// Page size is 10 guests on phones and 15 on other devices; every page count and Skip/Take
    /// below uses it.
    /// </summary>
    private int GuestsInPage { get; } = DeviceInfo.Idiom == DeviceIdiom.Phone ? 10 : 15;

    private ObservableCollection<Community> _communities;
    /// <summary>
    /// Filled from the dwelling data response and passed to the add and edit pages; set to null
    /// after a failed request, which makes UpdateGuestPasses show the no-data state.
    /// </summary>
    private DwellingCommunityData _currentDwellingCommunityData;
    private ObservableCollection<Guest> _filteredGuestList;
    /// <summary>
    /// Full sorted guest list from the last load; null until a load sets it.
    /// </summary>
    private List<Guest> _guestList;
    private bool _isNoGuestPassesData;
    private int _pageNumber;
    private Community _selectedCommunity;
    private int _total;
    private string _activePassesString;
    private string _expiredPassesString;

    private string _searchParam = "";
    private bool _isPrevPageVisible = false;
    private bool _isNextPageVisible = false;
    private string _noActivePasses = "";
    /// <summary>
    /// Auth string from the last auth request, emptied when that request fails; sent with every
    /// guest request.
    /// </summary>
    private string _dwellingAuthString = "";

    public GuestPassesViewModel()
    {
        AddGuestCommand = new Command(AddGuest, () => _canExecuteCommands);
        SearchCommand = new Command(Search, () => _canExecuteCommands);
        ClearSearchCommand = new Command(ClearSearch, () => _canExecuteCommands);
        PrevPageCommand = new Command(PrevPage, () => _canExecuteCommands);
        NextPageCommand = new Command(NextPage, () => _canExecuteCommands);
        EditGuestCommand = new Command<Guest>(EditGuest, x => _canExecuteCommands);
        ComposeEmailCommand = new Command<Guest>(ComposeEmailCall, x => _canExecuteCommands);

        // Commands start disabled; setting SelectedCommunity below triggers CheckFeatureAvailable,
        // which enables them again.
        CanExecuteCommands(false);

        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);

        // Restores the community saved under the "Community" key by matching Id, else takes the
        // first one, so Communities needs at least one entry.
        SelectedCommunity =
            Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>(nameof(Community))?.Id) ??
            Communities[0];
    }

    public ICommand AddGuestCommand { get; protected set; }
    public ICommand SearchCommand { get; protected set; }
    public ICommand ClearSearchCommand { get; protected set; }
    public ICommand PrevPageCommand { get; protected set; }
    public ICommand NextPageCommand { get; protected set; }
    public ICommand EditGuestCommand { get; protected set; }
    public ICommand ComposeEmailCommand { get; protected set; }

    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    public int PageNumber
    {
        get => _pageNumber;
        set
        {
            SetProperty(ref _pageNumber, value);
            // PageNumberString is computed, so its change is raised by hand.
            OnPropertyChanged(nameof(PageNumberString));
        }
    }

    public int TotalGuests
    {
        get => _total;
        set
        {
            // Three computed properties depend on the total, so each is notified.
            SetProperty(ref _total, value);
            OnPropertyChanged(nameof(TotalItemsString));
            OnPropertyChanged(nameof(PageNumberString));
            OnPropertyChanged(nameof(HasActivePasses));
        }
    }

    public bool HasActivePasses => TotalGuests > 0;
    public bool BackButtonIsVisible => true;

    public string TotalItemsString => $"Guests: {TotalGuests}";

    public string PageNumberString
    {
        // E.g. 23 guests at 10 per page gives a ceiling of 2.3, which is 3, so "1 of 3"; 0 guests
        // gives 0, raised to 1, so "1 of 1".
        get => $"{PageNumber} of {Math.Max(Math.Ceiling(TotalGuests / (double)GuestsInPage), 1)}";
    }

    public Community SelectedCommunity
    {
        get => _selectedCommunity;
        set
        {
            // Reassigning the same community reloads nothing.
            if (_selectedCommunity == value) return;
            
            SetProperty(ref _selectedCommunity, value);
            // Community is a computed alias of the name, so it is notified separately.
            OnPropertyChanged(nameof(Community));

            // Persists the choice and its Role, so the constructor can restore the community
            // later.
            PropertiesManager.SetValue(nameof(Community), value);
            PropertiesManager.SetValue("Role", value.Role);
            SearchParam = "";
            // Search and paging reset before the load, so the new list opens on page 1 with no
            // filter.
            PageNumber = 1;
            
            CheckFeatureAvailable();
        }
    }

    public string Community => SelectedCommunity.Name;

    public string SearchParam
    {
        get => _searchParam;
        set => SetProperty(ref _searchParam, value);
    }

    public bool ArrowIsVisible => Communities.Count > 1;

    public bool IsNoGuestPassesData
    {
        get => _isNoGuestPassesData;
        set => SetProperty(ref _isNoGuestPassesData, value);
    }

    public ObservableCollection<Guest> FilteredGuestList
    {
        get => _filteredGuestList;
        set => SetProperty(ref _filteredGuestList, value);
    }

    public string ActivePassesString
    {
        get => _activePassesString;
        set => SetProperty(ref _activePassesString, value);
    }

    public string ExpiredPassesString
    {
        get => _expiredPassesString;
        set => SetProperty(ref _expiredPassesString, value);
    }

    public bool IsPrevPageVisible
    {
        get => _isPrevPageVisible;
        set => SetProperty(ref _isPrevPageVisible, value);
    }

    public bool IsNextPageVisible
    {
        get => _isNextPageVisible;
        set => SetProperty(ref _isNextPageVisible, value);
    }

    public string NoActivePasses
    {
        get => _noActivePasses;
        set => SetProperty(ref _noActivePasses, value);
    }

    public bool IsPaginatorVisible
    {
        get => IsPrevPageVisible || IsNextPageVisible;
    }

    /// <summary>
    /// UpdateGuestPasses is passed as the callback, with the dwelling data and auth string the list
    /// was loaded with; AddGuest differs only by passing true and no guest.
    /// </summary>
    private void EditGuest(Guest selectedGuest)
    {
        NavigationManager.NavigateTo(
            new NavigationPage(new AddNewGuestPage(new AddNewGuestViewModel(_currentDwellingCommunityData,
                false, UpdateGuestPasses, SelectedCommunity, _dwellingAuthString, selectedGuest))));
    }

    private async void CheckFeatureAvailable()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity);
        // Commands are re-enabled right after the features load; if the guest-pass feature is off,
        // nothing more runs and the previous list stays.
        CanExecuteCommands(true);
        IsBusy = false;

        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.CommunityGuestPassesMenuFeature))
        {
            CanExecuteCommands(false);
            IsBusy = true;
        
            var rest = new RestManager();
            var res = await rest.GetDwellingAuthString(SelectedCommunity);
            // A failed auth request leaves no auth string, not the previous community's.
            if (res.IsSuccessStatusCode)
                _dwellingAuthString = await res.Content.ReadAsStringAsync();
            else
                _dwellingAuthString = "";
        
            // Requested even when the auth request failed; only this response decides whether
            // guests are loaded.
            var response = await rest.GetDwellingCommunityData(SelectedCommunity);

            CanExecuteCommands(true);
            IsBusy = false;

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var content = await response.Content.ReadAsStringAsync();

                _currentDwellingCommunityData = JsonConvert.DeserializeObject<DwellingCommunityData>(content);
                UpdateGuestPasses();
            }
            else
            {
                // Clears the data, so later add, edit or reload calls see no community data, and
                // empties the shown list.
                _currentDwellingCommunityData = null;
                _guestList = new List<Guest>();
                PopulateFilteredGuestList();
                IsNoGuestPassesData = true;
                NoActivePasses = "No guest passes are active.";
            }
        }
    }

    /// <summary>
    /// Shape of the dwelling data JSON; CommunityId and HomeId go with every guest request, UserId
    /// only with the e-pass request.
    /// </summary>
    public class DwellingCommunityData
    {
        public string DLCommunityKey { get; set; }
        public int DLCommunityId { get; set; }
        public int DLHomeId { get; set; }
        public int DLUserId { get; set; }
    }

    private async void UpdateGuestPasses()
    {
        CanExecuteCommands(false);
        IsBusy = true;

        // Reached when no dwelling data is loaded; the shown list is left as it is.
        if (_currentDwellingCommunityData == null)
        {
            IsNoGuestPassesData = true;
            CanExecuteCommands(true);
            IsBusy = false;
            return;
        }

        // Any exception while requesting, reading or parsing lands in the catch, which alerts and
        // leaves an empty list.
        try
        {
            var response = await new RestManager().GetDwGuestsInCommunity(new GuestDataTransport
            {
                AuthString = _dwellingAuthString,
                CommunityId = _currentDwellingCommunityData.DLCommunityId,
                HomeId = _currentDwellingCommunityData.DLHomeId
            });
            
            var content = await response.Content.ReadAsStringAsync();
            var data = JsonConvert.DeserializeObject<GetGuestsResponse>(content);

            // Active guests come first because false sorts before true, then guests are ordered by
            // last name; a missing Guests array becomes an empty list.
            _guestList = new List<Guest>((data.Guests ?? new List<Guest>()).OrderBy(it => it.IsExpired).ThenBy(it => it.LastName));
        }
        catch
        {
            await AlertMessageHelper.ShowAlert("", "An error occurred while sending the request. Please try again later.",
                Resource.OK);
            _guestList = new List<Guest>();
        }

        PopulateFilteredGuestList();
        NoActivePasses = "No guest passes are active.";
        
        CanExecuteCommands(true);
        IsBusy = false;
    }

    private void PopulateFilteredGuestList()
    {
        IEnumerable<Guest> collection;

        // The term is trimmed and lowercased, so "  Ann " matches the friendly name "Joanne"
        // regardless of case.
        if (!string.IsNullOrEmpty(SearchParam.Trim().ToLower()))
            collection = _guestList.Where(it => it.GuestFriendlyName.ToLower().Contains(SearchParam.Trim().ToLower()));
        else
            collection = _guestList;

        // _guestList is null until a load sets it; in that case the total drops to 0 and the page
        // stays empty.
        if (collection != null)
        {
            // Totals count every match, not just the shown page.
            TotalGuests = collection.Count();
            ActivePassesString = $"Active: {collection.Count(it => !it.IsExpired)}";
            ExpiredPassesString = $"Expired: {collection.Count(it => it.IsExpired)}";
        }
        else
            TotalGuests = 0;

        var filteredList = new ObservableCollection<Guest>();

        var grayBackColor = ColorsHelper.ListGrayBackColor;
        var whiteBackColor = ColorsHelper.ListWhiteBackColor;

        var i = 0;
        // Page 3 of 23 guests at 10 per page skips 20 and takes the last 3; rows alternate white,
        // gray, white, starting with the first.
        if (collection != null)
            foreach (var item in collection.Skip((PageNumber - 1) * GuestsInPage).Take(GuestsInPage))
            {
                i++;
                item.BackColor = i % 2 == 0 ? grayBackColor : whiteBackColor;
                filteredList.Add(item);
            }

        FilteredGuestList = filteredList;

        // With 23 guests at 10 per page, page 2 shows both arrows and page 3 only the back one.
        IsPrevPageVisible = PageNumber != 1;
        IsNextPageVisible = PageNumber < Math.Ceiling(TotalGuests / (double)GuestsInPage);

        // IsPaginatorVisible is computed from the two flags, so it is notified after both are set.
        OnPropertyChanged(nameof(IsPaginatorVisible));
    }

    /// <summary>
    /// Rebuilds the current page from the cached list without any request.
    /// </summary>
    public void UpdateCurrentListPresentation()
    {
        PopulateFilteredGuestList();
    }

    #region command handlers

    private void AddGuest()
    {
        NavigationManager.NavigateTo(
            new NavigationPage(new AddNewGuestPage(new AddNewGuestViewModel(_currentDwellingCommunityData,
                true, UpdateGuestPasses, SelectedCommunity, _dwellingAuthString))));
    }

    private void Search()
    {
        if (Conn)
        {
            // Resets to page 1, so a narrower result never leaves PageNumber past its last page.
            PageNumber = 1;
            PopulateFilteredGuestList();
        }
    }

    private void ClearSearch()
    {
        if (Conn)
        {
            PageNumber = 1;
            SearchParam = "";
            PopulateFilteredGuestList();
        }
    }

    private void PrevPage()
    {
        if (Conn)
        {
            if (PageNumber == 1) return;

            PageNumber--;
            PopulateFilteredGuestList();
        }
    }

    private void NextPage()
    {
        if (Conn)
        {
            // With 23 guests at 10 per page, from page 3 the next page would be 4, which is more
            // than 3, so nothing happens.
            if (PageNumber + 1 > Math.Ceiling(TotalGuests / (double)GuestsInPage)) return;

            PageNumber++;
            PopulateFilteredGuestList();
        }
    }

    private async void ComposeEmailCall(Guest selectedGuest)
    {
        // The e-pass is sent only when the user picks Yes in the confirmation.
        if (Conn)
            await AlertMessageHelper.ShowAlertWithAction("",
                $"Would you like to email a copy of this request to {selectedGuest.Email}? Guests must show the request to a guard to obtain a pass into {SelectedCommunity.Name}.",
                Resource.No, Resource.Yes, null, () => SendEpassToGuest(selectedGuest, "Your guest pass has been sent to your guest."));
    }

    private async void SendEpassToGuest(Guest selectedGuest, string confimMessage)
    {
        CanExecuteCommands(false);
        IsBusy = true;
        
        // Needs dwelling data loaded; the community, home, user and guest ids all go into the
        // request.
        var response = await new RestManager().GetDwEpassForGuest(
            new GuestDataTransport
            {
                AuthString = _dwellingAuthString,
                CommunityId = _currentDwellingCommunityData.DLCommunityId,
                HomeId = _currentDwellingCommunityData.DLHomeId,
                UserId = _currentDwellingCommunityData.DLUserId,
                GuestId = selectedGuest.GuestID
            });

        // Success needs both HTTP 200 and a PassID key in the JSON reply; every other outcome
        // shows the same error alert.
        if (response.StatusCode == HttpStatusCode.OK)
        {
            var content = await response.Content.ReadAsStringAsync();

            var passData = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);

            if (passData.ContainsKey("PassID"))
            {
                await AlertMessageHelper.ShowAlert("", confimMessage, Resource.OK);
            }
            else
            {
                await AlertMessageHelper.ShowAlert("", "An error occurred while sending the request. Please try again later.",
                    Resource.OK);
            }
        }
        else
        {
            var content = await response.Content.ReadAsStringAsync();
            await AlertMessageHelper.ShowAlert("", "An error occurred while sending the request. Please try again later.",
                Resource.OK);
        }

        CanExecuteCommands(true);
        IsBusy = false;
    }

    /// <summary>
    /// Besides this view model's own commands, also refreshes the base class's ShowMenuCommand and
    /// BackCommand, so they too are blocked during requests.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)SearchCommand).ChangeCanExecute();
        ((Command)ClearSearchCommand).ChangeCanExecute();
        ((Command)PrevPageCommand).ChangeCanExecute();
        ((Command)NextPageCommand).ChangeCanExecute();
        ((Command)AddGuestCommand).ChangeCanExecute();
        ((Command)EditGuestCommand).ChangeCanExecute();
        ((Command)ComposeEmailCommand).ChangeCanExecute();
    }

    #endregion
}
