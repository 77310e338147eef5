/*
 * On Android only, web navigation handlers mark the bound view model busy when navigation starts
 * and idle when it completes.
 */
using PelraNor.Controls;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class ElectionsPage : ContentPage
{
	public ElectionsPage()
	{
        InitializeComponent();
	}


    private void electionsWebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if(DeviceInfo.Platform == DevicePlatform.Android)
    	(this.BindingContext as BaseViewModel).IsBusy= true;
    }

    private void electionsWebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        // Clears the flag that the Navigating handler set, so the busy state ends after each
        // navigation.
        if (DeviceInfo.Platform == DevicePlatform.Android)
            (this.BindingContext as BaseViewModel).IsBusy = false;
    }
    
}
