/*
 * Shows the browser page bound to the view model it is given.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class BrowserPage : ContentPage
{
	public BrowserPage(BrowserViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}
}
