/*
 * Moves keyboard focus from the phone entry to the email entry, then to the description editor, as
 * each entry completes, and on iOS keeps the description editor at least 120 tall.
 */
using PelraNor.Controls;
using PelraNor.ViewModels;
using PelraNor.Helpers;

namespace PelraNor.Views;

public partial class EntryAccessRequestPage : ContentPage
{
    EntryAccessRequestViewModel _vm;

    public EntryAccessRequestPage()
	{
		InitializeComponent();

		// The "as" cast gives null instead of throwing when the XAML binding context is some other
		// type.
		_vm = BindingContext as EntryAccessRequestViewModel;
	}

	private void DayTimePhoneNumberEntry_Completed(object sender, EventArgs e)
	{
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            // Focus moves only after a 250 ms wait on the main thread.
            await Task.Delay(250);
            EmailAddressEntry.Focus();
        });
    }

    private void EmailAddressEntry_Completed(object sender, EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await Task.Delay(250);
            DescriptionEditor.Focus();
        });
    }

    private void DescriptionEditor_SizeChanged(object sender, EventArgs e)
    {
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            // Only a rendered height below 120 raises HeightRequest; taller editors keep their
            // size.
            if (DescriptionEditor.Height < 120)
                DescriptionEditor.HeightRequest = 120;
        }
    }

    private void DescriptionEditor_TextChanged(object sender, TextChangedEventArgs e)
    {
    }
}
