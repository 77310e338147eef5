/*
 * Shows a popup list of communities, filtered by a case-insensitive name prefix as the user types.
 * It passes the tapped community to the caller's callback, then closes itself through Mopups.
 */
using PelraNor.Helpers;
using PelraNor.Models;
using Mopups.Pages;
using Mopups.Services;


namespace PelraNor.Views;

public partial class SelectCommunityAutocomletePage : PopupPage
{
    #region Variables

    private List<Community> _communities;
    private Action<Community> _updateCommunityAction;
    private Action _trickCommunityAction;
    #endregion

    #region Constructor

    public SelectCommunityAutocomletePage()
    {
        InitializeComponent();
    }

    public SelectCommunityAutocomletePage(List<Community> communities, Action<Community> updateCommunityAction)
    {
        InitializeComponent();
        _communities = communities;
        _updateCommunityAction = updateCommunityAction;
        // An empty search shows every community and sets the empty-state text before any typing.
        UpdateListCommunities();
    }

    #endregion

    #region ButtonEvents
    private void searchEntry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Lower-casing matches the lower-cased names in UpdateListCommunities, so "Ber" finds
        // "Bergen".
        UpdateListCommunities(e.NewTextValue.ToLower());
    }

    private async void communitiesList_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        DeviceHelper.RunOnMainThread(() => { searchEntry.Unfocus(); });
        // The callback runs before the popup is removed.
        _updateCommunityAction(e.Item as Community);
        await MopupService.Instance.RemovePageAsync(this);
    }

    private void UpdateListCommunities(string search="")
    {
        var list = !string.IsNullOrEmpty(search) ? _communities.Where(it => it.Name.ToLower().StartsWith(search)) : _communities;
        communitiesList.ItemsSource = list;

        // The empty-state text shows only when no name starts with the search.
        noCommunitiesText.IsVisible= list.Count()==0;
    }

    private async void Cancel_Tapped(object sender, TappedEventArgs e)
    {
        DeviceHelper.RunOnMainThread(() => { searchEntry.Unfocus(); });
        await MopupService.Instance.RemovePageAsync(this);
    }

    #endregion
}
