/*
 * Drives the landing page: a community picker and the quick-access tiles for the features active
 * in the chosen community. Choosing a community stores it and its role, refetches its features,
 * and rebuilds the tiles from MenuViewModel.VisibleGroups. Tiles open pages through
 * MenuViewModel.Open, but only while commands are enabled.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// The landing page: the community picker and the tiles of the features that are on for the
/// selected community.
/// </summary>
public class LandingViewModel : BaseViewModel
{
    private ObservableCollection<Community> _communities;
    private Community _community;
    private List<QuickAccessGroup> _groups;

    public ICommand ItemTappedCommand { get; protected set; }

    public LandingViewModel()
    {
        // Taps share MenuViewModel.Open with the flyout menu and are ignored while a feature
        // refresh is running.
        ItemTappedCommand = new Command<QuickAccessItemData>(MenuViewModel.Open, item => _canExecuteCommands);

        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // With no communities at all, FirstOrDefault yields null, the setter ignores it, and no
        // features are loaded.
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id)
            ?? Communities.FirstOrDefault();
    }

    public Community SelectedCommunity
    {
        get => _community;
        set
        {
            // Re-selecting the current community does nothing, so features are only refetched on a
            // real change.
            if (value != null && _community != value)
            {
                _community = value;
                OnPropertyChanged("SelectedCommunity");
                OnPropertyChanged("Community");
                PropertiesManager.SetValue("Community", value);
                PropertiesManager.SetValue("Role", value.Role);
                UpdateFeatures();
            }
        }
    }

    public string Community => SelectedCommunity?.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    public List<QuickAccessGroup> Groups
    {
        get => _groups;
        set => SetProperty(ref _groups, value);
    }

    /// <summary>
    /// Public so the page can rebuild the tiles from the current feature data without a refetch.
    /// </summary>
    public void SetLandingDataVisibility()
    {
        Groups = MenuViewModel.VisibleGroups();
    }

    private async void UpdateFeatures()
    {
        IsBusy = true;
        // Commands stay off during the fetch so no tile opens a page while the feature data is
        // being replaced.
        CanExecuteCommands(false);
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(SelectedCommunity);
        SetLandingDataVisibility();
        CanExecuteCommands(true);
        IsBusy = false;
    }

    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ItemTappedCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
    }
}
