/*
 * Code-behind for a complaint form page that walks keyboard focus through a fixed chain of fields
 * as each one is completed: phone, email, address, city, state, zip, then the description editor.
 * Each hop is queued onto the main thread and waits 250 ms before focusing the next control. On
 * iOS it also keeps the description editor at least 120 units tall.
 */
using PelraNor.Helpers;
namespace PelraNor.Views;

public partial class ComplianceConcernPage : ContentPage
{
    public ComplianceConcernPage()
    {
        InitializeComponent();
    }

    private void DescriptionEditor_TextChanged(object sender, TextChangedEventArgs e)
    {

    }

    private void DayTimePhoneNumberEntry_Completed(object sender, EventArgs e)
    {
		// The returned task is not awaited, so this handler returns at once and focus moves later
		// on the main thread.
		Helpers.DeviceHelper.RunOnMainThreadAsync(async () =>
		{
			await System.Threading.Tasks.Task.Delay(250);
            EmailAddressEntry.Focus();
        });      
    }

    private void EmailAddressEntry_Completed(object sender, EventArgs e)
    {
        Helpers.DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await System.Threading.Tasks.Task.Delay(250);
            NonComplianceAddressEntry.Focus();
        });      
    }

    private void NonComplianceAddressEntry_Completed(object sender, EventArgs e)
    {
        Helpers.DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await System.Threading.Tasks.Task.Delay(250);
            NonComplianceCityEntry.Focus();
        });    
    }

    private void NonComplianceCityEntry_Completed(object sender, EventArgs e)
    {
        Helpers.DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await System.Threading.Tasks.Task.Delay(250);
            NonComplianceStateEntry.Focus();
        });    
    }

    private void NonComplianceStateEntry_Completed(object sender, EventArgs e)
    {
        Helpers.DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await System.Threading.Tasks.Task.Delay(250);
            NonComplianceZipEntry.Focus();
        });    
    }

    /// <summary>
    /// Zip is the last single-line entry, so the chain ends by focusing the multiline description
    /// editor.
    /// </summary>
    private void NonComplianceZipEntry_Completed(object sender, EventArgs e)
    {
        Helpers.DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await System.Threading.Tasks.Task.Delay(250);
            DescriptionEditor.Focus();
        });    
    }

    private void DescriptionEditor_SizeChanged(object sender, EventArgs e)
    {
		// Only applies on iOS: a measured height of 80 sets HeightRequest to 120, while 150 is
		// left unchanged.
		if (DeviceInfo.Platform == DevicePlatform.iOS)
			if (DescriptionEditor.Height < 120)
				DescriptionEditor.HeightRequest = 120;
	}
}
