/*
 * Builds the flyout menu and maps menu items to pages. VisibleGroups keeps only the quick-access
 * items whose menu feature is active for the current community, grouped for display. The landing
 * page uses the same method for its tiles. The menu rebuilds its groups whenever the feature data
 * raises CommunityFeaturesUpdated. Open turns an item's Tag into navigation to a new page wrapped
 * in its own NavigationPage, or into sign-out.
 */
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Views;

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
        // Unlike the landing tiles, menu taps have no can-execute gate.
        ItemTappedCommand = new Command<QuickAccessItemData>(Open);
        // Groups are built once here from the feature data already loaded, then refreshed by the
        // event below.
        Groups = VisibleGroups();
        // The handler captures this view model and rebuilds Groups from the latest data each time
        // the event fires.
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
        // The dictionary maps each menu feature to its active flag. An item whose feature is
        // missing from it is dropped, the same as an inactive one.
        var features = CommunityFeaturesHelper.FeaturesData.GetMenuFeaturesDictionary();
        // Items with features X on, Y off and Z absent leave only the X item. Groups keep the
        // order in which each group first appears among the items.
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
        // Tags are matched exactly and case-sensitively; an unmatched tag does nothing.
        switch (item.Tag)
        {
            case "Notifications":
                NavigationManager.NavigateTo(new NavigationPage(new NotificationsPage()));
                break;
            case "ChangePassword":
                NavigationManager.NavigateTo(new NavigationPage(new ChangePasswordPage()));
                break;
            case "Feedback":
                NavigationManager.NavigateTo(new NavigationPage(new SuggestFeaturePage()));
                break;
            case "RemoveAccount":
                NavigationManager.NavigateTo(new NavigationPage(new RemoveAccountPage()));
                break;
            case "ComplianceConcern":
                NavigationManager.NavigateTo(new NavigationPage(new Views.ComplianceConcernPage()));
                break;
            case "MaintenanceRequest":
                NavigationManager.NavigateTo(new NavigationPage(new Views.MaintenanceRequestPage()));
                break;
            case "ChangeofAddress":
                NavigationManager.NavigateTo(new NavigationPage(new Views.ChangeofAddressPage()));
                break;
            case "FeeWaiver":
                NavigationManager.NavigateTo(new NavigationPage(new Views.FeeWaiverPage()));
                break;
            case "EntryAccessRequest":
                NavigationManager.NavigateTo(new NavigationPage(new Views.EntryAccessRequestPage()));
                break;
            case "BoardTasks":
                NavigationManager.NavigateTo(new NavigationPage(new Views.TasksPage()));
                break;
            case "RecordArchive":
                NavigationManager.NavigateTo(new NavigationPage(new Views.RecordArchivePage()));
                break;
            case "GuestPasses":
                NavigationManager.NavigateTo(new NavigationPage(new Views.GuestPassesPage()));
                break;
            case "GuestPassesABDi":
                NavigationManager.NavigateTo(new NavigationPage(new Views.ABDiPassesPage()));
                break;
            case "ResidentDirectory":
                NavigationManager.NavigateTo(new NavigationPage(new Views.ResidentDirectoryPage()));
                break;
            case "BoardDashbord":
                NavigationManager.NavigateTo(new NavigationPage(new Views.BoardVuePage()));
                break;
            case "AssociationDocs":
                NavigationManager.NavigateTo(new NavigationPage(new Views.AssociationDocumentsPage()));
                break;
            case "BoardDocuments":
                NavigationManager.NavigateTo(new NavigationPage(new Views.BoardDocumentsPage()));
                break;
            case "MembershipCard":
                NavigationManager.NavigateTo(new NavigationPage(new MembershipCardPage()));
                break;
            case "eStatements":
                NavigationManager.NavigateTo(new NavigationPage(new eStatementsPage()));
                break;
            case "PayAndViewBalance":
                // This page is resolved from the app's service container instead of being
                // constructed directly.
                NavigationManager.NavigateTo(new NavigationPage(IPlatformApplication.Current.Services.GetRequiredService<PayPage>()));
                break;
            case "Violations":
                NavigationManager.NavigateTo(new NavigationPage(new ViolationsPage()));
                break;
            case "Invoices":
                NavigationManager.NavigateTo(new NavigationPage(new InvoicesPage()));
                break;
            case "ArchitecturalRequests":
                NavigationManager.NavigateTo(new NavigationPage(new ArchitecturalRequestsPage()));
                break;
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
                // Sign-out goes through UserViewModel instead of navigating.
                UserViewModel.SignOut();
                break;
        }
    }
}
