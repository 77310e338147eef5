/*
 * Code-behind for a request form page: the constructor binds the injected view model, and each
 * Completed handler moves focus along a fixed chain of entries, from phone to email to request
 * type to materials to colors.
 */
using PelraNor.Controls;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.ViewModels;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Platform;
using Mopups.Pages;
using System;

namespace PelraNor.Views;




[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewRequestPage : ContentPage
{
    public NewRequestPage(NewRequestViewModel vm)
    {
        InitializeComponent();
        // Set after InitializeComponent, so the XAML bindings resolve against the view model.
        this.BindingContext = vm;
        GC.Collect();
    }


    void DayTimePhoneNumberEntry_Completed(System.Object sender, System.EventArgs e)
    {
        // The 250 ms wait runs before Focus, and Focus runs on the main thread, as UI views
        // require.
        DeviceHelper.RunOnMainThreadAsync(async () => { await Task.Delay(250); EmailAddressEntry.Focus(); });
    }



    void EmailAddressEntry_Completed(System.Object sender, System.EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () => { await Task.Delay(250); RequestTypeEntry.Focus(); });
    }



    void RequestTypeEntry_Completed(System.Object sender, System.EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () => { await Task.Delay(250); MaterialsToBeUsedEntry.Focus(); });
    }

    private void MaterialsToBeUsedEntry_Completed(object sender, EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () => { await Task.Delay(250); ColorsToBeUsedEntry.Focus(); });
    }
}
