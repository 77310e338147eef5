/*
 * Moves keyboard focus through the password-change form: completing the current-password entry
 * focuses the new-password entry, and completing that focuses the retype entry, each after 250 ms
 * on the main thread.
 */
using System.Diagnostics.CodeAnalysis;
using PelraNor.Helpers;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class ChangePasswordPage : ContentPage
{
	public ChangePasswordPage()
	{
		InitializeComponent();
	}

	private void CurrentPasswordEntry_Completed(object sender, EventArgs e)
    {
        // The returned task is not awaited, so the handler returns at once and focus moves later.
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await Task.Delay(250);
            
            PasswordEntry.Focus();
        });
    }

	private void PasswordEntry_Completed(object sender, EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () =>
		{
			await Task.Delay(250);

			RetypedPasswordEntry.Focus();
		});
	}
}
