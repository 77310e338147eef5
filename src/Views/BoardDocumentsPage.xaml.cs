/*
 * While the page is shown, sends the navigation manager's custom back-key event to the view
 * model's GoToParentFolder, gated by its IsGoToParentVisible flag.
 */
using PelraNor.ViewModels;

using PelraNor.Data;

namespace PelraNor.Views;

public partial class BoardDocumentsPage : ContentPage
{	
	private BoardDocumentsViewModel _vm;
	public BoardDocumentsPage()
	{
		InitializeComponent();

		// The view model comes from the BindingContext set by the XAML in InitializeComponent, so
		// this cast must follow that call.
		_vm = (BoardDocumentsViewModel)BindingContext;
	}

	protected override void OnAppearing()
	{
        try
		{ NavigationManager.CustomBackKeyLogicNeeded += NavigationManager_CustomBackKeyLogicNeeded; }
		catch { }
		NavigationManager.HasCustomBackLogic = _vm.IsGoToParentVisible;

        base.OnAppearing();
	}

    protected override void OnDisappearing()
    {
        try
        {
			NavigationManager.HasCustomBackLogic = false;
			// Pairs with the subscription in OnAppearing so a hidden page stops handling the back
			// key.
			NavigationManager.CustomBackKeyLogicNeeded -= NavigationManager_CustomBackKeyLogicNeeded;
		}
        catch { }

        base.OnDisappearing();
    }

    private void NavigationManager_CustomBackKeyLogicNeeded(object sender, EventArgs e)
    {
        _vm.GoToParentFolder();
    }
}
