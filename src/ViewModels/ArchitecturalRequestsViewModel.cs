/*
 * Builds the community picker from CommunityListHelpers.Communities and preselects the stored
 * community, or else the first one. Selecting a community while online stores it and its Role,
 * then refreshes that community's features. If the Architectural Requests menu feature is active,
 * it sets IsNewRequestVisible and loads the resident's requests as ArchitecturalRequestsList rows.
 * NewRequest opens a NewRequestPage and hands it a callback that reloads this list.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels;

/// <summary>
/// Architectural Requests: the resident's requests, each expandable to its details and notes. A
/// new request can be made while the community's CreateArchitecturalRequestFeature is on.
/// </summary>
public class ArchitecturalRequestsViewModel : BaseViewModel
{
    public ArchitecturalRequestsViewModel()
    {
        NewRequestCommand = new Command(NewRequest, () => _canExecuteCommands);
        // Commands start disabled and are enabled by CheckCommunityFeature once the features have
        // loaded. If the app is offline at startup, the next assignment is ignored and they stay
        // disabled.
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Needs at least one community, because the fallback indexes Communities[0].
        SelectedCommunity = Communities.FirstOrDefault(x =>
            x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    public ICommand NewRequestCommand { get; protected set; }

    ObservableCollection<Community> _communities;
    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    Community _selectedCommunity;
    public Community SelectedCommunity
    {
        get => _selectedCommunity;
        set
        {
            // Selections made offline, null values, and re-selecting the same community are all
            // ignored, so nothing is stored and nothing reloads.
            if (Conn && value != null && _selectedCommunity != value)
            {
                _selectedCommunity = value;
                OnPropertyChanged();
                // Community is the selection's name derived for display, so its change is raised
                // as well.
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue(nameof(Community), value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckCommunityFeature();
            }
        }
    }

    public string Community => SelectedCommunity?.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    List<ArchitecturalRequestsList> _requests;
    public List<ArchitecturalRequestsList> Requests
    {
        get => _requests;
        set => SetProperty(ref _requests, value);
    }

    bool _isNewRequestVisible;
    public bool IsNewRequestVisible
    {
        get => _isNewRequestVisible;
        set => SetProperty(ref _isNewRequestVisible, value);
    }

    async void CheckCommunityFeature()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(SelectedCommunity, false);
        IsBusy = false;
        CanExecuteCommands(true);
        // When the menu feature is off, no request is made and Requests keeps its previous value.
        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.ArchitecturalRequestsMenuFeature))
        {
            // A feature that is missing counts as off.
            IsNewRequestVisible = CommunityFeaturesHelper.FeaturesData.GetFeatureById(Constants.CreateArchitecturalRequestFeature)?.IsActive == true;
            await LoadData();
        }
    }

    async Task LoadData()
    {
        IsBusy = true;
        var response = await new RestManager().GetArchitecturalRequests(SelectedCommunity.ResidentKey);
        IsBusy = false;
        // Each request becomes a row that keeps the whole request as Details along with its notes.
        // Any non-OK status shows a no-data alert instead.
        if (response.StatusCode == HttpStatusCode.OK)
            Requests = JsonConvert.DeserializeObject<List<ArchitecturalRequest>>(await response.Content.ReadAsStringAsync())
                .Select(request => new ArchitecturalRequestsList
                {
                    TrackingNo = request.RequestNo,
                    Date = request.RequestDate,
                    Status = request.Status,
                    Description = request.Description,
                    Details = request,
                    Notes = request.Notes
                })
                .ToList();
        else
            await AlertMessageHelper.ShowAlert(string.Empty, Resource.NoDataForUser, Resource.OK);
    }

    void NewRequest()
    {
        // The callback reloads the list for whichever community is selected when it runs.
        NavigationManager.NavigateTo(new NavigationPage(new NewRequestPage(new NewRequestViewModel(SelectedCommunity, async () => await LoadData()))));
    }

    void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)NewRequestCommand).ChangeCanExecute();
    }
}
