/*
 * Shows the association documents of the selected community. Selecting a community stores it and
 * its Role and refreshes its features. A homeowner is then sent to a new landing page; other roles
 * load the documents. Documents are grouped by type in ascending order, then by year. Tapping one
 * downloads its bytes and passes them to FileManagerHelper.SaveAndOpen, or shows an error.
 * Commands are disabled while each request runs.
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
/// The association's financial documents of the selected community, grouped by document type and
/// then by year; a tapped document is downloaded and opened.
/// </summary>
public class AssociationDocumentsViewModel : BaseViewModel
{
    private ObservableCollection<Community> _communities;
    private Community _selectedCommunity;
    private IEnumerable<FirstLevelGroup> _docTypesList;

    public ICommand FileSelectCommand { get; protected set; }

    public AssociationDocumentsViewModel()
    {
        // The command's availability depends only on _canExecuteCommands, not on the tapped item.
        FileSelectCommand = new Command<AssociationDocumentItem>(FileSelect, x => _canExecuteCommands);

        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Needs at least one community, because the fallback indexes Communities[0].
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
            // There is no connection check here; only null or unchanged selections are ignored.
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

    public IEnumerable<FirstLevelGroup> DocTypesList
    {
        get => _docTypesList;
        set => SetProperty(ref _docTypesList, value);
    }

    private async void CheckFeatureAvailable()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity);
        IsBusy = false;
        CanExecuteCommands(true);

        // A homeowner is redirected to a fresh landing page and the navigation stack is then
        // cleared, so no documents are loaded for that role.
        if (SelectedCommunity.Role == Roles.Homeowner)
        {
            NavigationManager.NavigateTo(new NavigationPage(new LandingPage()));
            NavigationManager.ClearNavigationStack();
        }
        else
        {
            await LoadDocuments();
        }
    }

    private async Task LoadDocuments()
    {
        // When offline, this returns before any flags change, and the current list stays as it is.
        if (!Conn) return;

        CanExecuteCommands(false);
        IsBusy = true;

        // Starts empty, so a non-OK status or a thrown exception still produces an empty grouping
        // rather than null.
        var documents = new List<AssociationDocumentItem>();
        try
        {
            var response = await new RestManager().GetAssociationDocuments(SelectedCommunity);
            if (response.StatusCode == HttpStatusCode.OK)
                documents = JsonConvert.DeserializeObject<List<AssociationDocumentItem>>(await response.Content.ReadAsStringAsync());
        }
        catch
        {
        }

        // Newest year first, and within a year the newest document first.
        DocTypesList = documents
            .GroupBy(d => d.DocumentType)
            .OrderBy(g => g.Key)
            .Select(type => new FirstLevelGroup
            {
                GroupName = type.Key,
                Groups = type.GroupBy(d => d.Year)
                    .OrderByDescending(g => g.Key)
                    .Select(year => new DocumentsGroup
                    {
                        GroupName = year.Key,
                        Documents = year.OrderByDescending(d => d.Created).ToList()
                    })
                    .ToList()
            })
            .ToList();

        // Year keys are strings, so the descending order is text order; four-digit years such as
        // "2024" and "2023" still come out newest first.
        IsBusy = false;
        CanExecuteCommands(true);
    }

    private async void FileSelect(AssociationDocumentItem item)
    {
        // Does nothing offline or when no item was tapped.
        if (!Conn || item == null) return;

        CanExecuteCommands(false);
        IsBusy = true;

        byte[] data = null;
        try
        {
            var response = await new RestManager().DownloadAssociationDocument(item);
            // A non-OK status or an exception leaves data null, which leads to the error alert
            // below.
            if (response.StatusCode == HttpStatusCode.OK)
                data = await response.Content.ReadAsByteArrayAsync();
        }
        catch
        {
        }

        IsBusy = false;
        CanExecuteCommands(true);

        // Busy and the commands are restored before the file opens or the alert shows.
        if (data != null)
            await FileManagerHelper.SaveAndOpen(item.Name, data);
        else
            await AlertMessageHelper.ShowAlert("", "Error loading file, please try again", Resource.OK);
    }

    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)FileSelectCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
    }

    /// <summary>
    /// Outer group: one document type together with its year groups.
    /// </summary>
    public class FirstLevelGroup
    {
        public string GroupName { get; set; }
        public IEnumerable<DocumentsGroup> Groups { get; set; }
    }

    public class DocumentsGroup
    {
        public string GroupName { get; set; }
        /// <summary>
        /// Typed as object. LoadDocuments fills it with the AssociationDocumentItem list of one
        /// year.
        /// </summary>
        public IEnumerable<object> Documents { get; set; }
    }
}
