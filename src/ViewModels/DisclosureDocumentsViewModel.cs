/*
 * Lists a community's property documents by type and marks the ones changed since last seen.
 * Choosing a community refreshes its features; if the documents feature is on, the list is
 * downloaded into _documents and UpdateFilesList builds the groups. Seen dates are kept as JSON in
 * one dictionary, keyed by community Id, a "|" and the file's FullPath. FileSelect downloads and
 * opens a file, then records its date and rebuilds the list so the mark clears.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// The selected community's property documents, grouped by type. A document modified since the
/// user last saw it is marked changed until it is opened; opening one saves it and hands it to the
/// device. The dates seen are kept in Settings.PropertyDocumentsDates.
/// </summary>
public class DisclosureDocumentsViewModel : BaseViewModel
{
    private ObservableCollection<Community> _communities;
    private Community _selectedCommunity;
    private List<LocalFile> _documents = new List<LocalFile>();
    private List<LocalFilesList> _filesList;

    public DisclosureDocumentsViewModel()
    {
        // The command ignores which file is passed when deciding if it can run.
        FileSelectCommand = new Command<BindableLocalFile>(FileSelect, file => _canExecuteCommands);
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    public ICommand FileSelectCommand { get; protected set; }

    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    public bool BackButtonIsVisible => true;

    public Community SelectedCommunity
    {
        get => _selectedCommunity;
        set
        {
            if (_selectedCommunity != value)
            {
                SetProperty(ref _selectedCommunity, value);
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue("Community", value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckFeatureAvailable();
            }
        }
    }

    public string Community => SelectedCommunity.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    public List<LocalFilesList> FilesList
    {
        get => _filesList;
        set => SetProperty(ref _filesList, value);
    }

    private async void CheckFeatureAvailable()
    {
        CanExecuteCommands(false);
        IsBusy = true;

        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity);

        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.PropertyDocumentsMenuFeature))
        {
            try
            {
                var response = await new RestManager().GetPropertyDocuments(_selectedCommunity);
                // A failed status or an exception leaves an empty list, and the groups are still
                // rebuilt from it.
                _documents = response.IsSuccessStatusCode
                    ? JsonConvert.DeserializeObject<List<LocalFile>>(await response.Content.ReadAsStringAsync())
                    : new List<LocalFile>();
            }
            catch
            {
                _documents = new List<LocalFile>();
            }
            UpdateFilesList();
        }

        CanExecuteCommands(true);
        IsBusy = false;
    }

    /// <summary>
    /// The first time a community's documents are shown, their dates are taken as seen, so only
    /// later changes are marked.
    /// </summary>
    private void UpdateFilesList()
    {
        var seen = SeenDates();
        // The prefix keeps each community's dates apart. For example, community 7 and path
        // "a/b.pdf" give the key "7|a/b.pdf".
        var prefix = _selectedCommunity.Id + "|";
        // First time means no stored key at all begins with this community's prefix.
        var firstTime = !seen.Keys.Any(key => key.StartsWith(prefix));
        foreach (var document in _documents)
        {
            if (firstTime)
                seen[prefix + document.FullPath] = document.Modified;
            // Changed when no date is stored, or when the document's date is later than the stored
            // one. If either date is null, the comparison is false, so the file counts as
            // unchanged once a key exists.
            document.HasChanged = !seen.TryGetValue(prefix + document.FullPath, out var date) || document.Modified > date;
        }
        // Written back on every rebuild, so the dates seeded on the first visit are kept.
        Settings.PropertyDocumentsDates = JsonConvert.SerializeObject(seen);

        // Remembers which groups were open, by description, so the rebuilt list keeps them open.
        var expanded = FilesList?.Where(x => x.IsExpanded).Select(x => x.Description).ToList() ?? new List<string>();
        FilesList = _documents.GroupBy(x => x.DocumentType).Select(group =>
        {
            // A group is marked when any of its documents is marked.
            var files = new LocalFilesList { Description = group.Key, HasChanged = group.Any(x => x.HasChanged), IsExpanded = expanded.Contains(group.Key) };
            foreach (var document in group)
                files.LocalFiles.Add(new BindableLocalFile(document) { HasChanged = document.HasChanged });
            return files;
        }).ToList();
    }

    /// <summary>
    /// An empty setting gives an empty dictionary, which makes the next rebuild a first time.
    /// </summary>
    private static Dictionary<string, DateTime?> SeenDates() =>
        string.IsNullOrEmpty(Settings.PropertyDocumentsDates)
            ? new Dictionary<string, DateTime?>()
            : JsonConvert.DeserializeObject<Dictionary<string, DateTime?>>(Settings.PropertyDocumentsDates);

    private async void FileSelect(BindableLocalFile file)
    {
        if (!Conn)
            return;

        CanExecuteCommands(false);
        IsBusy = true;
        try
        {
            var response = await new RestManager().DownloadPropertyDocument(_selectedCommunity, file.FullPath);
            if (response.IsSuccessStatusCode)
            {
                // The date is recorded only after the file saves and opens. If that step throws,
                // the catch shows DocumentNotFound and the file stays marked.
                await FileManagerHelper.SaveAndOpen(file.Name, await response.Content.ReadAsByteArrayAsync());

                var seen = SeenDates();
                seen[_selectedCommunity.Id + "|" + file.FullPath] = file.Modified;
                Settings.PropertyDocumentsDates = JsonConvert.SerializeObject(seen);
                // Rebuilding from the current _documents picks up the new date and clears this
                // file's mark without another download.
                UpdateFilesList();
            }
            else
                await AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.DocumentNotFound, Localization.Resource.OK);
        }
        catch
        {
            await AlertMessageHelper.ShowAlert(string.Empty, Localization.Resource.DocumentNotFound, Localization.Resource.OK);
        }
        // Commands come back on after success, failure or an exception.
        IsBusy = false;
        CanExecuteCommands(true);
    }

    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)FileSelectCommand).ChangeCanExecute();
    }
}
