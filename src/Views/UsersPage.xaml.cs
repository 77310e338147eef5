/*
 * Code-behind for a page bound to a UsersViewModel: it focuses the user name entry shortly after
 * appearing, passes switch toggles on TaxonomyItem rows to the view model by id, and has the view
 * model send its selection event on disappearing.
 */
using System.Threading.Tasks;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class UsersPage : ContentPage
{
    private UsersViewModel _vm;

    public UsersPage(UsersViewModel vm)
    {
        InitializeComponent();

        _vm = vm;
        BindingContext = _vm;
    }

    protected override void OnAppearing() => DeviceHelper.RunOnMainThreadAsync(async () =>
    {
        await Task.Delay(250);
        UserNameEntry.Focus();
    });
    
    protected override void OnDisappearing()
    {
        // Runs every time the page leaves view, before the base handler.
        _vm.SendUsersSelectedEvent();
        
        base.OnDisappearing();
    }

    private void ItemToggled(object sender, ToggledEventArgs e)
    {
        // A sender that is not a Switch, or a Switch whose binding context is not a TaxonomyItem,
        // yields null here and the toggle is ignored.
        var item = (sender as Switch)?.BindingContext as TaxonomyItem;
        
        if (item != null)
            _vm.ItemUserToggled(item.Id);
    }
}
