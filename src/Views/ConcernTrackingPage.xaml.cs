/*
 * Loads the page markup, then binds a view model built with the maintenance flag, which defaults
 * to false.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class ConcernTrackingPage : ContentPage
{
	public ConcernTrackingPage(bool isMaintenance = false)
	{
		InitializeComponent();
        BindingContext = new ConcernTrackingViewModel(isMaintenance);
	}
}
