/*
 * Drives a paged resident directory for the selected community. Choosing a community saves it with
 * its role and refreshes that community's features, then either loads the first page or sends the
 * user to the landing page. The plain listing and the search both fetch rows from the server
 * starting at _currentStartRow, keep the returned list and a has-more flag, and then give each row
 * an alternating background and tappable email spans before publishing it as FilteredResidents.
 * Paging moves _currentStartRow and reloads through whichever fetch matches the search box. All
 * commands share one enabled flag, which the busy operations clear while they run and set again
 * when done.
 */
using PelraNor.Models;
using PelraNor.Views;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace PelraNor.ViewModels
{
    public class ResidentDirectoryViewModels : BaseViewModel
    {
        #region Events

        /// <summary>
        /// Raised after each fetch, once FilteredResidents has been replaced, and before the paging
        /// properties are re-announced.
        /// </summary>
        public event EventHandler ListPageSwitched; 

        #endregion

        #region Fields

        /// <summary>
        /// Filled once in the constructor from the shared community list.
        /// </summary>
        private ObservableCollection<Community> _communities;
        /// <summary>
        /// Starts empty rather than null, because Search and LoadPage call Trim on it directly.
        /// </summary>
        private string _searchParam = "";
        private List<ResidentDirectoryItem> _filteredResidents;
        private int _pageNumber;
        /// <summary>
        /// The last successful server page. It stays unchanged when a request returns a non-OK
        /// status, so a failed fetch re-shows the previous rows.
        /// </summary>
        private List<ResidentDirectoryItem> _residents;
        private Community _selectedCommunity;
        private int _total;
        /// <summary>
        /// Zero-based offset of the first shown row, sent with every fetch. Search, ClearSearch and
        /// a feature-enabled community change reset it to 0. PrevPage and NextPage move it.
        /// </summary>
        private int _currentStartRow = 0;
        /// <summary>
        /// The server's has-more flag from the last successful fetch. It alone decides
        /// IsNextVisible and whether NextPage does anything.
        /// </summary>
        private bool _hasNextItems = false;

        #endregion

        #region Constructor

        public ResidentDirectoryViewModels()
        {
            // Every command's can-execute check reads the same _canExecuteCommands flag, so
            // CanExecuteCommands enables or disables them all together.
            SearchCommand = new Command(Search, () => _canExecuteCommands);
            ClearSearchCommand = new Command(ClearSearch, () => _canExecuteCommands);
            PrevPageCommand = new Command(PrevPage, () => _canExecuteCommands);
            NextPageCommand = new Command(NextPage, () => _canExecuteCommands);
            PhoneCallCommand = new Command<string>(InitPhoneCall, (string x) => _canExecuteCommands);
            ComposeEmailCommand = new Command<string>(ComposeEmailCall, (string x) => _canExecuteCommands);
            MyProfileCommand = new Command(OpenMyProfile, () => _canExecuteCommands);
            OpenMapsCommand = new Command<ResidentDirectoryItem>(OpenMaps, (ResidentDirectoryItem x) => _canExecuteCommands);

            PageNumber = 1;

            // Communities[0] below requires this list to hold at least one community, or
            // construction throws.
            Communities = new ObservableCollection<Community>(Helpers.CommunityListHelpers.Communities);
            // Restores the saved community by matching Id, falling back to the first entry.
            // Assigning it runs the setter, so constructing the view model already starts the
            // feature check and possibly the first load.
            SelectedCommunity = Communities.FirstOrDefault(x => x.Id == Data.PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
        }

        #endregion

        #region Properties

        #region Commands

        public ICommand SearchCommand { get; protected set; }

        public ICommand ClearSearchCommand { get; protected set; }

        public ICommand PrevPageCommand { get; protected set; }

        public ICommand NextPageCommand { get; protected set; }

        public ICommand PhoneCallCommand { get; protected set; }

        public ICommand ComposeEmailCommand { get; protected set; }

        public ICommand MyProfileCommand { get; protected set; }

        public ICommand OpenMapsCommand { get; protected set; }

        #endregion


        public ObservableCollection<Community> Communities
        {
            get => _communities;
            set => SetProperty(ref _communities, value);
        }

        public int PageNumber
        {
            get => _pageNumber;
            // Also raises PageNumberString, although that text is built from _currentStartRow and
            // the row count, not from this number.
            set
            {
                SetProperty(ref _pageNumber, value);
                OnPropertyChanged(nameof(PageNumberString));
            }
        }

        public int TotalResidents
        {
            get => _total;
            set
            {
                // The total is the row count of the current page, not of the whole directory, so
                // both texts that depend on it are refreshed.
                SetProperty(ref _total, value);
                OnPropertyChanged(nameof(TotalItemsString));
                OnPropertyChanged(nameof(PageNumberString));
            }
        }

        public bool BackButtonIsVisible => true;

        public string TotalItemsString => $"Listings: {TotalResidents}";

        /// <summary>
        /// Shows the 1-based range of the rows on screen. For example, a start row of 100 with 50
        /// rows gives "101 - 150". It is empty until the first list is published.
        /// </summary>
        public string PageNumberString => FilteredResidents != null ? $"{_currentStartRow + 1} - { _currentStartRow + FilteredResidents.Count}" : string.Empty;

        public Community SelectedCommunity
        {
            get => _selectedCommunity;
            set
            {
                // The setter is skipped when the same community is chosen again, so the features
                // are not refetched and the page is not reloaded.
                if (_selectedCommunity != value)
                {
                    SetProperty(ref _selectedCommunity, value);
                    OnPropertyChanged(nameof(Community));
                    // Persists the choice and its role, so other screens and a later construction
                    // start from this community.
                    Data.PropertiesManager.SetValue("Community", value);
                    Data.PropertiesManager.SetValue("Role", value.Role);
                    // Not awaited. The feature fetch and the reload continue after the setter
                    // returns.
                    CheckFeatureAvailable();
                }
            }
        }

        public string Community => SelectedCommunity.Name;

        public string SearchParam
        {
            get => _searchParam;
            set => SetProperty(ref _searchParam, value);
        }

        public List<ResidentDirectoryItem> FilteredResidents
        {
            get => _filteredResidents;
            set => SetProperty(ref _filteredResidents, value);
        }

        /// <summary>
        /// The community picker arrow is shown only when there is more than one community to switch
        /// between.
        /// </summary>
        public bool ArrowIsVisible => Communities.Count > 1;

        public bool IsNextVisible => _hasNextItems;

        /// <summary>
        /// Previous is offered whenever the list does not start at the first row.
        /// </summary>
        public bool IsPrevVisible => _currentStartRow > 0;

        public bool IsPaginatorVisible => IsNextVisible || IsPrevVisible; 

        #endregion

        #region Methods

        /// <summary>
        /// Disables commands while the community's features are fetched. It then reloads from the
        /// first row if the community has IsVms equal to 1 and the resident directory feature is
        /// active. Otherwise it leaves the page for the landing page. An active-flag community
        /// whose feature is off stays on the page without loading.
        /// </summary>
        private async void CheckFeatureAvailable()
        {
            CanExecuteCommands(false);
            IsBusy = true;
            await Helpers.CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity);
            IsBusy = false;
            CanExecuteCommands(true);

            if (SelectedCommunity.IsVms == 1)
            {
                // Checks the feature set just fetched for _selectedCommunity, so this call must
                // come after the await above.
                if (Helpers.CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Data.Constants.ResidentDirectoryMenuFeature))
                {
                    SearchParam = "";
                    // Clears the search and resets the paging state before loading, so the new
                    // community starts at row 0 with no filter.
                    PageNumber = 1;
                    _currentStartRow = 0;
                    UpdateResidentDirectory();
                }
            }
            else
            {
                // With the features already fetched this runs while the page is still being built:
                // the page's own navigation goes first.
                await System.Threading.Tasks.Task.Yield();
                Data.NavigationManager.NavigateTo(new Microsoft.Maui.Controls.NavigationPage(new LandingPage()));
                // Clears the stack after pushing the landing page, so Back cannot return to this
                // directory.
                Data.NavigationManager.ClearNavigationStack();
            }
        }

        private async void OpenMaps(ResidentDirectoryItem rdItem)
        {
            // The country is fixed, and only state, street and city come from the row.
            var placemark = new Microsoft.Maui.Devices.Sensors.Placemark
            {
                CountryName = "United States",
                AdminArea = rdItem.State,
                Thoroughfare = rdItem.Address,
                Locality = rdItem.City
            };

            try
            {
                // Any failure to open a map is swallowed, so tapping an address can fail without a
                // message.
                await Microsoft.Maui.ApplicationModel.Map.OpenAsync(placemark);
            }
            catch (Exception)
            {
                // No map application available to open
            }
        }

        /// <summary>
        /// Loads the profile before navigating and passes UpdateResidentDirectory as a callback, so
        /// the profile screen can ask this list to refetch the current page.
        /// </summary>
        private async void OpenMyProfile()
        {
            if (Conn)
            {
                CanExecuteCommands(false);
                IsBusy = true;

                var profileViewModel = new ResidentDirectoryProfileViewModel(Communities.ToList(), SelectedCommunity.Id, UpdateResidentDirectory);
                var hasData = await profileViewModel.GetProfileData();

                IsBusy = false;
                CanExecuteCommands(true);

                // Navigates only when profile data came back. Otherwise the user stays here and
                // sees an alert.
                if (hasData)
                    Data.NavigationManager.NavigateTo(new Microsoft.Maui.Controls.NavigationPage(new Views.ResidentDirectoryProfilePage(profileViewModel)));
                else
                    await Helpers.AlertMessageHelper.ShowAlert(string.Empty, "Profile data not found.", Localization.Resource.OK);
            }
        }

        private async void ComposeEmailCall(string mail)
        {
            if (Conn)
            {
                CanExecuteCommands(false);

                try
                {
                    // The address is appended to mailto: as given. PopulateFilteredResidentsList
                    // trims each address before passing it in.
                    await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri("mailto:" + mail));
                }
                catch
                {
                    await Helpers.AlertMessageHelper.ShowAlert(string.Empty, "Email is not supported on this device", Localization.Resource.OK);
                }
                CanExecuteCommands(true);
            }
        }

        /// <summary>
        /// Unlike the other actions, this one does not check Conn first.
        /// </summary>
        private async void InitPhoneCall(string phone)
        {
            CanExecuteCommands(false);
            var digitsOnly = new Regex(@"[^\d]");
            // Removes every non-digit before dialing. For example, "(12) 345-67" becomes
            // "1234567".
            var clearPhone = digitsOnly.Replace(phone, string.Empty);

            try
            {
                await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri("tel:" + clearPhone, UriKind.Absolute));
            }
            catch 
            {
                await Helpers.AlertMessageHelper.ShowAlert(string.Empty, "Phone calls are not supported on this device.", Localization.Resource.OK);
            }

            CanExecuteCommands(true);
        }

        /// <summary>
        /// Fetches the unfiltered page that starts at _currentStartRow. Public so the profile
        /// screen's callback and the community change can trigger a reload.
        /// </summary>
        public async void UpdateResidentDirectory()
        {
            if (Conn)
            {
                CanExecuteCommands(false);
                IsBusy = true;

                var response = await new Data.RestManager().GetCommunityResidentDirectory(SelectedCommunity, _currentStartRow);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string content = await response.Content.ReadAsStringAsync();

                    // The body is expected as an object with Item1, the rows, and Item2, the
                    // has-more flag. The anonymous type gives that shape to the deserializer.
                    var definition = new { Item1 = new List<ResidentDirectoryItem>(), Item2 = false };

                    var res = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(content, definition);

                    _residents = res.Item1;

                    _hasNextItems = res.Item2;
                }

                // Runs even after a non-OK response, republishing whatever _residents already
                // held.
                PopulateFilteredResidentsList();
                ListPageSwitched?.Invoke(this, null);

                // The paging properties are raised only after this short pause that follows
                // ListPageSwitched.
                await System.Threading.Tasks.Task.Delay(50);


                OnPropertyChanged(nameof(PageNumberString));
                OnPropertyChanged(nameof(IsNextVisible));
                OnPropertyChanged(nameof(IsPrevVisible));
                OnPropertyChanged(nameof(IsPaginatorVisible));




                IsBusy = false;
                CanExecuteCommands(true);
            }
        }

        /// <summary>
        /// Same flow as UpdateResidentDirectory, but it sends the trimmed, lower-cased search term
        /// and the current start row to the search endpoint.
        /// </summary>
        private async void LoadResidentDirectoryWithSearch()
        {
            if (Conn)
            {
                CanExecuteCommands(false);
                IsBusy = true;

                // The term is normalized here, so LoadPage only needs to decide whether a term
                // exists.
                var clearSearch = SearchParam.Trim().ToLower();

                var response = await new Data.RestManager().SearchInCommunityResidentDirectory(SelectedCommunity, clearSearch, _currentStartRow);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string content = await response.Content.ReadAsStringAsync();

                    var definition = new { Item1 = new List<ResidentDirectoryItem>(), Item2 = false };

                    var res = Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(content, definition);

                    _residents = res.Item1;

                    _hasNextItems = res.Item2;
                }

                PopulateFilteredResidentsList();
                ListPageSwitched?.Invoke(this, null);

                await System.Threading.Tasks.Task.Delay(50);


                OnPropertyChanged(nameof(PageNumberString));
                OnPropertyChanged(nameof(IsNextVisible));
                OnPropertyChanged(nameof(IsPrevVisible));
                OnPropertyChanged(nameof(IsPaginatorVisible));


                IsBusy = false;
                CanExecuteCommands(true);
            }
        }

        /// <summary>
        /// Decorates the current server rows in place and publishes them. When no list has ever
        /// arrived, it publishes an empty list and a zero total.
        /// </summary>
        private void PopulateFilteredResidentsList()
        {
            if (_residents != null)
            {
                TotalResidents = _residents.Count();

                OnPropertyChanged(nameof(IsPaginatorVisible));

                // ToList makes a new list object, so assigning it to FilteredResidents counts as a
                // change even when the rows are the same.
                var query = _residents.ToList();

                // This label is never shown. It only serves as the target for the small font size
                // lookup below.
                var residentEmailLabel = new Microsoft.Maui.Controls.Label();

                var greyBackgroundColor = Helpers.ColorsHelper.ListGrayBackColor;
                var whiteBackgroundColor = Helpers.ColorsHelper.ListWhiteBackColor;
                var j = 0;
                foreach (var residentItem in query)
                {
                    // j starts counting at 1, so the first row gets the white background, the
                    // second grey, and so on.
                    j++;
                    if (j % 2 == 0)
                        residentItem.BackgroundColor = greyBackgroundColor;
                    else
                        residentItem.BackgroundColor = whiteBackgroundColor;


                    if (!string.IsNullOrEmpty(residentItem.Email))
                    {
                        // Backticks are removed and the list is split on semicolons. For example,
                        // "a@x; b@y;" gives "a@x", " b@y" and "". The empty last entry is then
                        // dropped, leaving two addresses.
                        var emails = residentItem.Email.Replace("`", "").Trim().Split(';').ToList();
                        if (string.IsNullOrEmpty(emails.Last()))
                            emails.RemoveAt(emails.Count - 1);

                        residentItem.EmailsFormattedString = new Microsoft.Maui.Controls.FormattedString();

                        // With several addresses, each becomes its own tappable span, and two
                        // small-font line breaks are placed between neighbours but not after the
                        // last.
                        if (emails.Count > 1)
                        {
                            for (var i = 0; i < emails.Count; i++)
                            {
                                var email = emails[i].Trim();
                                var tapGesture = new Microsoft.Maui.Controls.TapGestureRecognizer();
                                tapGesture.Command = ComposeEmailCommand;
                                tapGesture.CommandParameter = email;
                                var emailSpan = new Microsoft.Maui.Controls.Span() { Text = email };
                                emailSpan.GestureRecognizers.Add(tapGesture);
                                residentItem.EmailsFormattedString.Spans.Add(emailSpan);
                                // The check on the last index keeps the trailing separator off the
                                // final address.
                                if (i < emails.Count - 1)
                                {
                                    residentItem.EmailsFormattedString.Spans.Add(new Microsoft.Maui.Controls.Span { Text = System.Environment.NewLine, FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(Microsoft.Maui.Controls.NamedSize.Small, residentEmailLabel) });
                                    residentItem.EmailsFormattedString.Spans.Add(new Microsoft.Maui.Controls.Span { Text = System.Environment.NewLine, FontSize = Microsoft.Maui.Controls.Device.GetNamedSize(Microsoft.Maui.Controls.NamedSize.Small, residentEmailLabel) });
                                }
                            }
                        }
                        else if (emails.Count > 0)
                        {
                            var tapGesture = new Microsoft.Maui.Controls.TapGestureRecognizer();
                            tapGesture.Command = ComposeEmailCommand;
                            tapGesture.CommandParameter = emails[0].Trim();
                            var emailSpan = new Microsoft.Maui.Controls.Span() { Text = emails[0].Trim() };
                            emailSpan.GestureRecognizers.Add(tapGesture);
                            residentItem.EmailsFormattedString.Spans.Add(emailSpan);
                        }
                    }
                }
                FilteredResidents = query;
            }
            else
            {
                FilteredResidents = new List<ResidentDirectoryItem>();
                TotalResidents = 0;
            }
        }

        /// <summary>
        /// Rebuilds the row styling and email spans from the rows already held, without a new
        /// request.
        /// </summary>
        public void UpdateCurrentListPresentation()
        {
            PopulateFilteredResidentsList();
        }

        private void Search()
        {
            // Each search starts again from row 0. Any text other than whitespace sends a search
            // request, and an empty box loads the plain list.
            if (Conn)
            {
                PageNumber = 1;
                _currentStartRow = 0;

                if (string.IsNullOrEmpty(SearchParam.Trim().ToLower()))
                    UpdateResidentDirectory();
                else
                    LoadResidentDirectoryWithSearch();
            }
        }

        /// <summary>
        /// Clears the term and returns to the first unfiltered page.
        /// </summary>
        private void ClearSearch()
        {
            if (Conn)
            {
                PageNumber = 1;
                SearchParam = "";
                _currentStartRow = 0;
                UpdateResidentDirectory();
            }
        }

        private void PrevPage()
        {
            if (Conn)
            {
                if (_currentStartRow == 0)
                    return;

                // Steps back a fixed 100 rows, clamped at 0. For example, start row 150 becomes
                // 50, and start row 60 becomes 0.
                _currentStartRow = _currentStartRow > 99 ? _currentStartRow - 100 : 0;

                LoadPage();
            }
        }

        private void NextPage()
        {
            if (Conn)
            {
                // Relies on the server flag, so Next does nothing on the last page even when the
                // button is bound.
                if (!_hasNextItems)
                    return;

                // Advances by the number of rows just shown. For example, start row 0 with 100
                // rows moves to 100.
                _currentStartRow += FilteredResidents.Count;

                LoadPage();
            }
        }

        /// <summary>
        /// Loads the rows from the current start row, of the search results while a search term is
        /// entered.
        /// </summary>
        private void LoadPage()
        {
            if (string.IsNullOrEmpty(SearchParam.Trim()))
                UpdateResidentDirectory();
            else
                LoadResidentDirectoryWithSearch();
        }
        private void CanExecuteCommands(bool value)
        {
            // _canExecuteCommands is held by the base view model and read by every command
            // predicate. Each ChangeCanExecute below makes that command re-query it. Each cast
            // requires the command to be a Command instance.
            _canExecuteCommands = value;

            ((Command)ShowMenuCommand).ChangeCanExecute();
            ((Command)BackCommand).ChangeCanExecute();
            ((Command)SearchCommand).ChangeCanExecute();
            ((Command)ClearSearchCommand).ChangeCanExecute();
            ((Command)PrevPageCommand).ChangeCanExecute();
            ((Command)NextPageCommand).ChangeCanExecute();
            ((Command)MyProfileCommand).ChangeCanExecute();
            ((Command)PhoneCallCommand).ChangeCanExecute();
            ((Command)ComposeEmailCommand).ChangeCanExecute();
        }

        #endregion
    }
}
