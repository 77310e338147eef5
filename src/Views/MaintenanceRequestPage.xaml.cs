/*
 * Code-behind for a maintenance request form that chains keyboard focus: completing the phone
 * entry moves to the email entry, then to the location editor, then to the description editor.
 */
using PelraNor.Behaviours;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class MaintenanceRequestPage : ContentPage
{
    public MaintenanceRequestPage()
    {
        InitializeComponent();
    }

    private void DescriptionEditor_TextChanged(object sender, TextChangedEventArgs e)
    {
    }

    private void DayTimePhoneNumberEntry_Completed(object sender, EventArgs e)
    {
        // The returned task is not awaited, so the handler returns before focus moves.
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            // Each hop in the chain waits 250 ms before focusing.
            await Task.Delay(250);
            EmailAddressEntry.Focus();
        });
    }

    private void EmailAddressEntry_Completed(object sender, EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await Task.Delay(250);
            MaintenanceLocationEditor.Focus();
        });
    }

    private void MaintenanceLocationEditor_Completed(object sender, EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await Task.Delay(250);
            // This is the last hop, and nothing here moves focus on from the description editor.
            DescriptionEditor.Focus();
        });
    }
}
