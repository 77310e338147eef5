/*
 * Shows the board documents of the selected community one folder at a time, with a name filter,
 * uploads, and forward and back paging over block URLs supplied by the server. Choosing a
 * community first refreshes its features. A homeowner is then sent to the landing page with the
 * back stack cleared; any other role gets the first page of the root folder. Every listing goes
 * through RefreshFiles, which disables all commands, fetches either page one by folder and name or
 * a stored block URL, colours the rows alternately and raises the paging properties. Opening a
 * folder, going up, searching, clearing the search and uploading all restart at page one through
 * LoadInitialBlockOfFiles.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels;

/// <summary>
/// The board's document library of the selected community: one folder at a time, 100 entries a
/// page by the server's next-block URL, a name search, and uploads from the phone or Dropbox into
/// the folder shown.
/// </summary>
public class BoardDocumentsViewModel : BaseViewModel
{
    private ObservableCollection<Community> _communities;
    private Community _selectedCommunity;
    private ObservableCollection<LocalFile> _files;
    private string _fileName = string.Empty;
    /// <summary>
    /// "" is the library's root; a folder is "/a/b".
    /// </summary>
    private string _currentFolder = string.Empty;
    /// <summary>
    /// The block URL the server gave for the page after the one shown; empty means there is no next
    /// page.
    /// </summary>
    private string _nextPageUrl = "";
    /// <summary>
    /// The next-block URLs already followed, one for each forward step; IsPrevVisible depends on
    /// its count.
    /// </summary>
    private readonly List<string> _historyPagesUrl = new List<string>();
    /// <summary>
    /// Zero-based page index, used only for the range text.
    /// </summary>
    private int _currentPageNumber = 0;

    public ICommand DropboxFileAddCommand { get; protected set; }
    public ICommand LocalFileAddCommand { get; protected set; }
    public ICommand SearchCommand { get; protected set; }
    public ICommand ClearSearchCommand { get; protected set; }
    public ICommand ParentFolderCommand { get; protected set; }
    public ICommand FileSelectCommand { get; protected set; }
    public ICommand NextPageCommand { get; protected set; }
    public ICommand PrevPageCommand { get; protected set; }

    public BoardDocumentsViewModel()
    {
        DropboxFileAddCommand = new Command(DropboxFileAdd, () => _canExecuteCommands);
        LocalFileAddCommand = new Command(LocalFileAdd, () => _canExecuteCommands);
        SearchCommand = new Command(LoadInitialBlockOfFiles, () => _canExecuteCommands);
        ClearSearchCommand = new Command(ClearSearch, () => _canExecuteCommands);
        ParentFolderCommand = new Command(GoToParentFolder, () => _canExecuteCommands);
        FileSelectCommand = new Command<LocalFile>(FileSelect, x => _canExecuteCommands);
        NextPageCommand = new Command(LoadNextPage, () => _canExecuteCommands);
        PrevPageCommand = new Command(LoadPrevPage, () => _canExecuteCommands);

        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Reuses the community last stored under "Community" if it is still in the list, otherwise
        // takes the first one; this assumes at least one entry.
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    public bool BackButtonIsVisible => true;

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
            // A null value is ignored, so the stored community and the listing stay as they are.
            if (value != null && _selectedCommunity != value)
            {
                SetProperty(ref _selectedCommunity, value);
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue("Community", value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckFeatureAvailable();
            }
        }
    }

    public string Community => SelectedCommunity?.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    public ImageSource PlusImage => ImagesCache.PlusForListsImage;

    public ImageSource GoToParentImage => ImagesCache.ArrowupImage;

    /// <summary>
    /// The root is the empty string, so the up button shows in any subfolder.
    /// </summary>
    public bool IsGoToParentVisible => _currentFolder != string.Empty;

    public string FileName
    {
        get => _fileName;
        set => SetProperty(ref _fileName, value);
    }

    public ObservableCollection<LocalFile> Files
    {
        get => _files;
        set => SetProperty(ref _files, value);
    }

    public bool IsNextVisible => !string.IsNullOrEmpty(_nextPageUrl);
    public bool IsPrevVisible => _historyPagesUrl.Count > 0;
    public bool IsPaginatorVisible => IsNextVisible || IsPrevVisible;

    /// <summary>
    /// The range shown, 100 entries a page: page index 1 with 5 entries gives "101 - 105".
    /// </summary>
    public string CurrentPageFilesQuan => Files != null ? $"{_currentPageNumber * 100 + 1} - {_currentPageNumber * 100 + Files.Count}" : "";

    private async void CheckFeatureAvailable()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity);
        IsBusy = false;
        CanExecuteCommands(true);

        // A homeowner role leaves this page for the landing page and clears the back stack.
        if (SelectedCommunity.Role == Roles.Homeowner)
        {
            NavigationManager.NavigateTo(new NavigationPage(new LandingPage()));
            NavigationManager.ClearNavigationStack();
        }
        else
        {
            // Folder and filter reset, so the previous community's path and search are not applied
            // to the new community.
            _currentFolder = string.Empty;
            FileName = string.Empty;
            LoadInitialBlockOfFiles();
        }
    }

    private async void LoadInitialBlockOfFiles()
    {
        // Clearing the URLs makes RefreshFiles fetch by folder and name, and page indexing
        // restarts at 0.
        _nextPageUrl = "";
        _historyPagesUrl.Clear();
        _currentPageNumber = 0;
        await RefreshFiles();
    }

    private async Task RefreshFiles(string dataBlockUrl = "")
    {
        // When offline, returns before touching the list, the commands or any property.
        if (!Conn) return;

        CanExecuteCommands(false);
        IsBusy = true;

        var files = new List<LocalFile>();
        try
        {
            // An empty dataBlockUrl means page one, filtered by the current folder and the trimmed
            // name; otherwise the server's block URL is fetched as given.
            var response = string.IsNullOrEmpty(dataBlockUrl)
                ? await new RestManager().GetBoardDocuments(SelectedCommunity, _currentFolder, FileName?.Trim())
                : await new RestManager().GetBoardDocumentsBlock(dataBlockUrl);
            // Any status other than 200, or an exception, leaves files empty, so the list is
            // cleared and the URL fields are not changed here.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var block = JsonConvert.DeserializeObject<BoardDocumentsBlock>(await response.Content.ReadAsStringAsync());
                files = block.Files;

                // The URL that led to this page is pushed before it is replaced. For example, page
                // one returns next U1; Next fetches U1, pushes U1 and stores U2 as next.
                if (!string.IsNullOrEmpty(_nextPageUrl))
                    _historyPagesUrl.Add(_nextPageUrl);
                _nextPageUrl = block.NextBlockUrl;
            }
        }
        catch
        {
        }

        var number = 0;
        foreach (var file in files)
        {
            // The server marks folders by their DocumentType, as Type is not sent.
            file.Type = file.DocumentType == "Folder" ? FileTypes.Folder : FileTypes.File;
            // Rows alternate counting from 1: the first row is white, the second gray.
            file.BackgroundColor = ++number % 2 == 0 ? ColorsHelper.ListGrayBackColor : ColorsHelper.ListWhiteBackColor;
        }
        Files = new ObservableCollection<LocalFile>(files);

        // The back key goes up a folder while one below the root is shown.
        NavigationManager.HasCustomBackLogic = _currentFolder != string.Empty;

        IsBusy = false;
        CanExecuteCommands(true);

        // These values are computed from fields, not set through SetProperty, so each needs an
        // explicit notice after every load.
        OnPropertyChanged(nameof(IsGoToParentVisible));
        OnPropertyChanged(nameof(IsNextVisible));
        OnPropertyChanged(nameof(IsPrevVisible));
        OnPropertyChanged(nameof(CurrentPageFilesQuan));
        OnPropertyChanged(nameof(IsPaginatorVisible));
    }

    private async void LoadNextPage()
    {
        // The index goes up before the fetch; RefreshFiles pushes the followed URL to history.
        if (!string.IsNullOrEmpty(_nextPageUrl))
        {
            _currentPageNumber++;
            await RefreshFiles(_nextPageUrl);
        }
    }

    private async void LoadPrevPage()
    {
        // As in the tasks list: the entry before the last is the previous page's URL; the first
        // page is fetched by folder and name instead.
        if (_historyPagesUrl.Count > 1)
        {
            // With history [U1, U2] while page index 2 is shown, U1 is fetched and history becomes
            // [U1]. Clearing _nextPageUrl first stops RefreshFiles from pushing U1 a second time.
            var url = _historyPagesUrl[_historyPagesUrl.Count - 2];
            _historyPagesUrl.RemoveAt(_historyPagesUrl.Count - 1);
            _nextPageUrl = "";
            // Keeps the range text from using a negative index.
            if (_currentPageNumber > 0)
                _currentPageNumber -= 1;
            await RefreshFiles(url);
        }
        else
        {
            LoadInitialBlockOfFiles();
        }
    }

    private void ClearSearch()
    {
        FileName = string.Empty;
        LoadInitialBlockOfFiles();
    }

    /// <summary>
    /// Opens the parent of the folder shown; at the root it does nothing.
    /// </summary>
    public void GoToParentFolder()
    {
        if (_currentFolder == string.Empty) return;

        // Cuts at the last slash: "/a/b" becomes "/a", and "/a" becomes "", the root.
        _currentFolder = _currentFolder[.._currentFolder.LastIndexOf('/')];
        FileName = string.Empty;
        LoadInitialBlockOfFiles();
    }

    private async void FileSelect(LocalFile file)
    {
        if (!Conn || file == null) return;

        // A folder opens in place and replaces the listing; only files are downloaded.
        if (file.Type == FileTypes.Folder)
        {
            _currentFolder = file.FullPath;
            FileName = string.Empty;
            LoadInitialBlockOfFiles();
            return;
        }

        CanExecuteCommands(false);
        IsBusy = true;

        byte[] data = null;
        try
        {
            // The whole file is read into memory before it is passed to SaveAndOpen.
            var response = await new RestManager().DownloadBoardDocument(SelectedCommunity, file.FullPath);
            if (response.StatusCode == HttpStatusCode.OK)
                data = await response.Content.ReadAsByteArrayAsync();
        }
        catch
        {
        }

        IsBusy = false;
        CanExecuteCommands(true);

        // data stays null after an exception or a non-200 status, and both give the same alert.
        if (data != null)
            await FileManagerHelper.SaveAndOpen(file.Name, data);
        else
            await AlertMessageHelper.ShowAlert("", "Error loading file, please try again", Resource.OK);
    }

    private async void LocalFileAdd()
    {
        if (!Conn) return;

        // Null after the helper's own alert (cancelled, wrong type or too big).
        var file = await AttachmentsHelper.GetFileForAttachment();
        if (file != null)
            await UploadFile(file);
    }

    private void DropboxFileAdd()
    {
        if (!Conn) return;

        var filesViewModel = new FilesViewModel(CloudStorages.Dropbox);
        // The handler is attached before navigating. When FilesViewModel raises SetSelectedFile,
        // the picked file is uploaded into whichever folder is shown at that moment.
        filesViewModel.SetSelectedFile += async file => await UploadFile(file);
        NavigationManager.NavigateTo(new NavigationPage(new FilesPage(filesViewModel)));
    }

    /// <summary>
    /// Sends the file into the folder shown, then lists that folder again from its first page.
    /// </summary>
    private async Task UploadFile(LocalFile file)
    {
        // A null file, or one without Data, is skipped without an alert.
        if (file?.Data == null) return;

        CanExecuteCommands(false);
        IsBusy = true;

        HttpResponseMessage response = null;
        try
        {
            response = await new RestManager().UploadBoardDocument(SelectedCommunity, _currentFolder, file);
        }
        catch
        {
        }

        IsBusy = false;
        CanExecuteCommands(true);

        // Any non-200 answer or exception shows an alert, but the folder is listed again either
        // way.
        if (response?.StatusCode != HttpStatusCode.OK)
            await AlertMessageHelper.ShowAlert("", "Error uploading file, please try again", Resource.OK);
        LoadInitialBlockOfFiles();
    }

    /// <summary>
    /// Sets the shared flag and refreshes this page's eight commands and the two header commands,
    /// so the buttons stay disabled while a request runs.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)DropboxFileAddCommand).ChangeCanExecute();
        ((Command)LocalFileAddCommand).ChangeCanExecute();
        ((Command)SearchCommand).ChangeCanExecute();
        ((Command)ClearSearchCommand).ChangeCanExecute();
        ((Command)ParentFolderCommand).ChangeCanExecute();
        ((Command)FileSelectCommand).ChangeCanExecute();
        ((Command)NextPageCommand).ChangeCanExecute();
        ((Command)PrevPageCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
    }

    /// <summary>
    /// The JSON shape of one page: its entries and the URL of the following block. IsNextVisible
    /// treats an empty or null NextBlockUrl as the last page.
    /// </summary>
    private class BoardDocumentsBlock
    {
        public List<LocalFile> Files { get; set; }
        public string NextBlockUrl { get; set; }
    }
}
