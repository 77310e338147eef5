/*
 * Binds the supplied view model, keeps the end-date picker's upper limit in step with its
 * MaxEndDate, and moves focus from field to field as each entry is completed.
 */
using PelraNor.Helpers;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class AddNewGuestPage : ContentPage
{
	public AddNewGuestPage(AddNewGuestViewModel vm)
	{
		InitializeComponent();

		BindingContext = vm;
		vm.PropertyChanged += Vm_PropertyChanged;
	}

	private void Vm_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(AddNewGuestViewModel.MaxEndDate))
			EndDatePicker.MaximumDate = (BindingContext as AddNewGuestViewModel)!.MaxEndDate;
	}

	void FirstName_Completed(object? sender, EventArgs e)
	{
		LastNameEntry.Focus();
	}

	void LastName_Completed(object? sender, EventArgs e)
	{
		DeviceHelper.RunOnMainThreadAsync(async () =>
		{
			await Task.Delay(250);
			StartDatePicker.Focus();
		});			
	}

	void EndDate_Selected(object? sender, DateChangedEventArgs e)
	{
		// A change away from 1 January 1900 does not move focus to the email entry.
		if (e.OldDate?.Date != new DateTime(1900, 1, 1))
			GuestEmailEntry.Focus();
	}

	void Image_Tapped(object? sender, TappedEventArgs e)
	{
		DeviceHelper.RunOnMainThread(() =>
		{
			// Unfocusing first means Focus acts on a picker that no longer holds focus.
			pkrPassTypes.Unfocus();
			pkrPassTypes.Focus();
		});
	}
}
