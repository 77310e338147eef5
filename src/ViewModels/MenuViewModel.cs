using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// The flyout menu: the same entries as the landing tiles, refreshed whenever the community's
/// features are fetched.
/// </summary>
public class MenuViewModel : BaseViewModel
{
    private List<QuickAccessGroup> _groups;

    public ICommand ItemTappedCommand { get; protected set; }

    public MenuViewModel()
    {
        ItemTappedCommand = new Command<QuickAccessItemData>(Open);
        Groups = VisibleGroups();
        CommunityFeaturesHelper.FeaturesData.CommunityFeaturesUpdated += (sender, e) => Groups = VisibleGroups();
    }

    public List<QuickAccessGroup> Groups
    {
        get => _groups;
        set => SetProperty(ref _groups, value);
    }

    /// <summary>
    /// The items whose menu feature is on for the current community, in their groups.
    /// </summary>
    public static List<QuickAccessGroup> VisibleGroups()
    {
        var features = CommunityFeaturesHelper.FeaturesData.GetMenuFeaturesDictionary();
        return CommunityFeaturesHelper.FeaturesData.AllQuickAccessItems
            .Where(item => features.TryGetValue(item.MenuFeature, out var isActive) && isActive)
            .GroupBy(item => item.Group)
            .Select(group => new QuickAccessGroup(group.Key, group))
            .ToList();
    }

    /// <summary>
    /// Opens the page an item's Tag names; SignOut ends the session.
    /// </summary>
    public static void Open(QuickAccessItemData item)
    {
        switch (item.Tag)
        {
            case "Election":
                NavigationManager.NavigateTo(new NavigationPage(new Views.ElectionsPage()));
                break;
            case "ContactsAndLinks":
                NavigationManager.NavigateTo(new NavigationPage(new Views.AssociationInfoPage()));
                break;
            case "TicketsAndFitness":
                // eTrack 3.0, where the community has it, takes the place of the tickets portal.
                if (CommunityFeaturesHelper.FeaturesData.GetFeatureById(Constants.Etrack_3_0MenuFeature)?.IsActive == true)
                    NavigationManager.NavigateTo(new NavigationPage(new Views.Etrack30Page()));
                else
                    NavigationManager.NavigateTo(new NavigationPage(new Views.TicketsAndFitnessPage()));
                break;
            case "RoomSchedule":
                NavigationManager.NavigateTo(new NavigationPage(new Views.RoomSchedulePage()));
                break;
            case "PropertyDocuments":
                NavigationManager.NavigateTo(new NavigationPage(new Views.DisclosureDocumentsPage()));
                break;
            case "FAQ":
                NavigationManager.NavigateTo(new NavigationPage(new Views.CommunityFaqPage()));
                break;
            case "SignOut":
                UserViewModel.SignOut();
                break;
        }
    }
}
