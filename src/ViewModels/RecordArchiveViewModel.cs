/*
 * Loads the records archive for the chosen community. After a feature refresh and a role check,
 * the service must authorize the app; its search fields then become filter items, and records
 * matching the filters and search text come back in one call. The full result stays in _records,
 * and only the current page of ten is copied into Files by ShowPage, which clamps the index and
 * raises the paging properties. Selecting a record fetches its PDF address, requesting and polling
 * a preview when there is none, then downloads and opens the file.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using AAMME.Models;
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Services;
using PelraNor.Views;

namespace PelraNor.ViewModels
{
    /// <summary>
    /// The records archive: the service's records matching the search text and the filter, shown
    /// ten a page. Tapping a record opens its PDF, asking for a preview first when none is ready.
    /// </summary>
    public class RecordArchiveViewModel : BaseViewModel
    {
        private const int PageSize = 10;
        /// <summary>
        /// With a one-second delay before each poll, a preview is waited on for about thirty
        /// seconds plus request time.
        /// </summary>
        private const int MaxStatusPolls = 30;

        private readonly SelridorDirectService _service = new SelridorDirectService();
        private ObservableCollection<Community> _communities;
        private Community _selectedCommunity;
        private ObservableCollection<RecordInfo> _files;
        private List<RecordInfo> _records = new List<RecordInfo>();
        /// <summary>
        /// Built from the service's search fields; ApplyFilter replaces the whole list with the
        /// filter page's edited copies.
        /// </summary>
        private List<RecordArchiveFilterItem> _filters = new List<RecordArchiveFilterItem>();
        private string _searchText;
        private int _pageIndex;

        public event EventHandler ListPageSwitched;

        public ICommand SearchCommand { get; protected set; }
        public ICommand ClearSearchCommand { get; protected set; }
        public ICommand FileFilterCommand { get; protected set; }
        public ICommand FileSelectCommand { get; protected set; }
        public ICommand NextPageCommand { get; protected set; }
        public ICommand PrevPageCommand { get; protected set; }

        public RecordArchiveViewModel()
        {
            // Commands are created before SelectedCommunity is set below, because that setter's
            // feature check casts them in CanExecuteCommands.
            SearchCommand = new Command(async () => await LoadRecords(), () => _canExecuteCommands);
            ClearSearchCommand = new Command(async () => { SearchText = string.Empty; await LoadRecords(); }, () => _canExecuteCommands);
            FileFilterCommand = new Command(FileFilter, () => _canExecuteCommands);
            FileSelectCommand = new Command<RecordInfo>(FileSelect, (x) => _canExecuteCommands);
            // Next and previous pass an unclamped index; ShowPage clamps it, so a tap past either
            // end stays on the edge page.
            NextPageCommand = new Command(() => ShowPage(_pageIndex + 1), () => _canExecuteCommands);
            PrevPageCommand = new Command(() => ShowPage(_pageIndex - 1), () => _canExecuteCommands);

            Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
            SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
        }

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
                // There is no connection check here; CheckFeatureAvailable makes it after
                // refreshing features.
                if (_selectedCommunity == value || value == null)
                    return;
                _selectedCommunity = value;
                OnPropertyChanged(nameof(SelectedCommunity));
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue("Community", value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckFeatureAvailable();
            }
        }

        public string Community => SelectedCommunity?.Name;
        public bool ArrowIsVisible => Communities.Count > 1;

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public ObservableCollection<RecordInfo> Files
        {
            get => _files;
            set => SetProperty(ref _files, value);
        }

        public ImageSource FileImage => ImagesCache.GetImageFromResource("pdf.png");
        public ImageSource FilterImage => ImagesCache.GetImageFromResource("filter.png");
        public bool HasActiveFilter => _filters.Any(x => x.IsActive);

        /// <summary>
        /// Ceiling division: 23 records give (23 + 9) / 10 = 3 pages, 20 give 2, none give 0.
        /// </summary>
        private int PagesCount => (_records.Count + PageSize - 1) / PageSize;
        public bool IsPrevVisible => _pageIndex > 0;
        public bool IsNextVisible => _pageIndex < PagesCount - 1;
        public bool IsPaginatorVisible => PagesCount > 1;
        public string PageNumberString => $"{_pageIndex + 1} / {PagesCount}";
        public string Total => $"Total: {_records.Count}";

        /// <summary>
        /// Homeowners cannot see the archive. Otherwise the service must authorize the app before
        /// its search fields and records are read.
        /// </summary>
        private async void CheckFeatureAvailable()
        {
            CanExecuteCommands(false);
            IsBusy = true;
            await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(SelectedCommunity, false);
            IsBusy = false;
            CanExecuteCommands(true);

            // The role is checked only after the feature refresh; a homeowner gets a new
            // LandingPage and the navigation stack is cleared.
            if (SelectedCommunity.Role == Roles.Homeowner)
            {
                NavigationManager.NavigateTo(new NavigationPage(new LandingPage()));
                NavigationManager.ClearNavigationStack();
                return;
            }
            // Without a connection the commands stay enabled, but nothing is loaded and no alert
            // is shown.
            if (!Conn)
                return;

            CanExecuteCommands(false);
            IsBusy = true;
            var authorized = await _service.IsAuthUser();
            if (authorized)
            {
                var fields = await _service.GetSearchData() ?? new List<SearchRecord>();
                // Every search field becomes a new inactive filter item, so filters chosen earlier
                // are dropped on each community change.
                _filters = fields.Select(RecordArchiveFilterItem.Create).ToList();
                OnPropertyChanged(nameof(HasActiveFilter));
            }
            IsBusy = false;
            CanExecuteCommands(true);

            // Records load only after the flags are reset, because LoadRecords sets IsBusy and the
            // command flag itself.
            if (authorized)
                await LoadRecords();
            else
                await AlertMessageHelper.ShowAlert("", "The records service did not authorize this app.", Resource.OK);
        }

        private async Task LoadRecords()
        {
            if (!Conn)
                return;

            CanExecuteCommands(false);
            IsBusy = true;
            // Filter clauses come first and the trimmed search text becomes a Keyword clause: a
            // DocumentType filter set to Minutes plus search budget gives DocumentType='Minutes'
            // AND Keyword='budget'; with neither the string is empty.
            var clauses = _filters.SelectMany(x => x.Clauses()).ToList();
            if (!string.IsNullOrWhiteSpace(SearchText))
                clauses.Add(RecordArchiveFilterItem.Clause("Keyword", "=", SearchText.Trim()));
            // A null result becomes an empty list, so paging and Total still work; every reload
            // then starts at the first page.
            _records = (await _service.GetRecords(string.Join(" AND ", clauses)))?.ToList() ?? new List<RecordInfo>();
            IsBusy = false;
            CanExecuteCommands(true);

            OnPropertyChanged(nameof(Total));
            ShowPage(0);
        }

        private void ShowPage(int index)
        {
            // With 0 pages Min gives -1 and Max lifts it to 0, so an empty result shows page 0
            // with no rows and reads 1 / 0.
            _pageIndex = Math.Max(0, Math.Min(index, PagesCount - 1));
            Files = new ObservableCollection<RecordInfo>(_records.Skip(_pageIndex * PageSize).Take(PageSize));
            var number = 0;
            foreach (var file in Files)
                file.BackgroundColor = ++number % 2 == 0 ? ColorsHelper.ListGrayBackColor : ColorsHelper.ListWhiteBackColor;

            OnPropertyChanged(nameof(IsPrevVisible));
            OnPropertyChanged(nameof(IsNextVisible));
            OnPropertyChanged(nameof(IsPaginatorVisible));
            OnPropertyChanged(nameof(PageNumberString));
            ListPageSwitched?.Invoke(this, EventArgs.Empty);
        }

        private void FileFilter()
        {
            // The filter page gets the current items, which it copies, and ApplyFilter as its
            // callback.
            NavigationManager.NavigateTo(new NavigationPage(new RecordArchiveFilterPage(new RecordArchiveFilterViewModel(_filters, ApplyFilter))));
        }

        private async void ApplyFilter(List<RecordArchiveFilterItem> filters)
        {
            // Keeps the edited copies and raises HasActiveFilter so its bindings update before the
            // reload, which returns to page one.
            _filters = filters;
            OnPropertyChanged(nameof(HasActiveFilter));
            await LoadRecords();
        }

        /// <summary>
        /// Opens the record's PDF. Without one, a preview is requested and its status polled until
        /// it is done; a file that cannot be downloaded is regenerated once.
        /// </summary>
        private async void FileSelect(RecordInfo record)
        {
            if (record == null || !Conn)
                return;

            CanExecuteCommands(false);
            IsBusy = true;
            var id = record.DataRecordId;
            var email = PropertiesManager.GetValue<string>("Email");
            var url = await _service.GetUrlPdf(id);
            // An existing PDF address counts as a completed preview; without one, a preview is
            // requested for the stored Email and the returned status is polled.
            var status = url == null ? await WaitForPreview(id, await _service.GetRecordPreview(id, email)) : Status.Completed;
            if (status == Status.Completed)
            {
                // After a fresh preview the address is fetched again. A failed download triggers
                // one regeneration request and, once that completes, a single retry with a new
                // address; still no data sets the status to Error.
                var data = await Download(url ?? await _service.GetUrlPdf(id));
                if (data == null && await WaitForPreview(id, await _service.GetRecordRegeneratePreview(id, email)) == Status.Completed)
                    data = await Download(await _service.GetUrlPdf(id));
                if (data != null)
                    await FileManagerHelper.SaveAndOpen($"record_{id}.pdf", data);
                else
                    status = Status.Error;
            }
            IsBusy = false;
            CanExecuteCommands(true);

            // Alerts come after the busy state is cleared: Coupon has its own message, and every
            // other status except Completed, including one still queued after the last poll, gets
            // the server error message.
            if (status == Status.Coupon)
                await AlertMessageHelper.ShowAlert("", "This record is not available for preview.", Resource.OK);
            else if (status != Status.Completed)
                await AlertMessageHelper.ShowAlert("", "Server communication error occurred. Please try again later.", Resource.OK);
        }

        private async Task<Status> WaitForPreview(int id, Status status)
        {
            // Polls only while the status is Queued or Processing, at most MaxStatusPolls times;
            // any other starting status returns at once, and after the last poll the result may
            // still be Queued or Processing.
            for (var i = 0; i < MaxStatusPolls && (status == Status.Queued || status == Status.Processing); i++)
            {
                await Task.Delay(1000);
                status = await _service.GetRecordPreviewStatus(id);
            }
            return status;
        }

        private static async Task<byte[]> Download(string url)
        {
            // An empty address or a non-success response gives null, which FileSelect treats as a
            // failed download.
            if (string.IsNullOrEmpty(url))
                return null;
            using var client = new HttpClient();
            var response = await client.GetAsync(url);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : null;
        }

        private void CanExecuteCommands(bool value)
        {
            // One flag gates all six archive commands plus the base class's menu and back
            // commands.
            _canExecuteCommands = value;
            ((Command)SearchCommand).ChangeCanExecute();
            ((Command)ClearSearchCommand).ChangeCanExecute();
            ((Command)FileFilterCommand).ChangeCanExecute();
            ((Command)FileSelectCommand).ChangeCanExecute();
            ((Command)NextPageCommand).ChangeCanExecute();
            ((Command)PrevPageCommand).ChangeCanExecute();
            ((Command)ShowMenuCommand).ChangeCanExecute();
            ((Command)BackCommand).ChangeCanExecute();
        }
    }
}
