/*
 * Shows a room schedule in a web view: navigation events toggle the view model's busy flag, a tap
 * opens the date picker, and resizing reloads the schedule.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class RoomSchedulePage : ContentPage
{
    private RoomScheduleViewModel _vm;
	public RoomSchedulePage()
	{
		InitializeComponent();
        // The handlers below require BindingContext to be a RoomScheduleViewModel.
        _vm = BindingContext as RoomScheduleViewModel;
    }

    private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        _vm.IsBusy = true;
    }

    private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        _vm.IsBusy = false;
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        datePicker.Focus();
    }

    private void Page_SizeChanged(object sender, EventArgs e)
    {
        // Reloads only once a schedule URL is set.
        if (!string.IsNullOrEmpty(_vm.RoomScheduleUrl))
        {
            roomSheduleWebView.Reload();
        }
    }
}
