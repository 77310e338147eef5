/*
 * Lists the selected community's contacts and links, grouped by their Group text, and acts on a
 * tapped one according to its type. Choosing a community, including the one picked in the
 * constructor, stores it and its role in PropertiesManager and runs CheckFeatureAvailable. That
 * method refreshes the community's features and fetches and groups the list only when the contacts
 * feature is active. The back and menu commands are disabled while it runs. The page calls
 * ContactSelect directly, not through a command.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels;

/// <summary>
/// The selected community's contacts and links, in groups: a phone dials, the manager's mail opens
/// the send-mail page, an e-mail opens the mail app and a link opens in the app's browser.
/// </summary>
public class AssociationInfoViewModel : BaseViewModel
{
    /// <summary>
    /// One row deserialized from the server's JSON; ContactSelect uses Data as the number, address
    /// or URL.
    /// </summary>
    public class AssociationInfoItemPresenter
    {
        public string Group { get; set; }
        public AssociationInfoTypes Type { get; set; }
        public string Data { get; set; }
    }

    /// <summary>
    /// A list that also carries its group's title, which is the shape a grouped list view binds to.
    /// </summary>
    public class AssociationInfoGroup : List<AssociationInfoItemPresenter>
    {
        public AssociationInfoGroup(string groupName, IEnumerable<AssociationInfoItemPresenter> items) : base(items)
        {
            GroupName = groupName;
        }

        public string GroupName { get; set; }
    }

    private ObservableCollection<Community> _communities;
    private Community _selectedCommunity;
    private List<AssociationInfoGroup> _contactsList;

    public AssociationInfoViewModel()
    {
        // Commands start disabled until the first feature check finishes.
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Reuses the community last stored under "Community" if it is still in the list, otherwise
        // takes the first one; this assumes the list has at least one entry.
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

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
                // Community is the header name derived from the selection, so it needs its own
                // change notice.
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue("Community", value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckFeatureAvailable();
            }
        }
    }

    public string Community => SelectedCommunity.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    /// <summary>
    /// Set only after the server answered: the page subscribes after the constructor and redraws
    /// on this property's change.
    /// </summary>
    public List<AssociationInfoGroup> ContactsList
    {
        get => _contactsList;
        set => SetProperty(ref _contactsList, value);
    }

    private async void CheckFeatureAvailable()
    {
        CanExecuteCommands(false);
        IsBusy = true;

        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity);

        // When the feature is off, ContactsList keeps whatever value it had before.
        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.ContactsAndLinksMenuFeature))
        {
            try
            {
                var response = await new RestManager().GetCommunityContacts(_selectedCommunity);
                // A non-success status gives an empty list and so no groups on the page; only an
                // exception sets ContactsList to null.
                var items = response.IsSuccessStatusCode
                    ? JsonConvert.DeserializeObject<List<AssociationInfoItemPresenter>>(await response.Content.ReadAsStringAsync())
                    : new List<AssociationInfoItemPresenter>();
                // GroupBy keeps groups in the order of their first item. Items in groups A, B, A
                // give two groups: A with two items, then B with one.
                ContactsList = items.GroupBy(x => x.Group).Select(g => new AssociationInfoGroup(g.Key, g)).ToList();
            }
            catch
            {
                ContactsList = null;
            }
        }

        CanExecuteCommands(true);
        IsBusy = false;
    }

    public async void ContactSelect(AssociationInfoItemPresenter item)
    {
        try
        {
            switch (item.Type)
            {
                case AssociationInfoTypes.Phone:
                    // Only digits are kept, so "(555) 123-4567" dials tel:5551234567; a leading
                    // "+" is dropped as well.
                    await Launcher.OpenAsync(new Uri("tel:" + new string(item.Data.Where(char.IsDigit).ToArray()), UriKind.Absolute));
                    break;
                case AssociationInfoTypes.ManagerMail:
                    // The manager address and the community go to the send-mail page, which puts
                    // the community's name and key into the subject and body.
                    await NavigationManager.NavigateTo(new NavigationPage(new AssociationInfoSendEmailPage(new AssociationInfoSendEmailViewModel(item.Data, _selectedCommunity))));
                    break;
                case AssociationInfoTypes.Email:
                    await Launcher.OpenAsync(new Uri("mailto:" + item.Data));
                    break;
                case AssociationInfoTypes.Link:
                    await NavigationManager.NavigateTo(new NavigationPage(new BrowserPage(new BrowserViewModel(item.Data))));
                    break;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Sets the shared flag; ChangeCanExecute makes the bound header buttons check it again.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
    }
}
