/*
 * Code-behind for a notifications page whose list cells drop their context actions on Android.
 */
using PelraNor.Controls;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class NotificationsPage : ContentPage
{
	public NotificationsPage()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Runs whenever a cell's binding context changes, so the actions are cleared again for each
	/// newly bound item.
	/// </summary>
	private void ViewCell_BindingContextChanged(object sender, EventArgs e)
	{
		if (DeviceInfo.Platform == DevicePlatform.Android)
		{
			(sender as ViewCell).ContextActions.Clear();
		}
	}

}
