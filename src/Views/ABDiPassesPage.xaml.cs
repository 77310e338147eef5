/*
 * The page hosts a WebView and watches its navigations. A navigation whose URL holds
 * passDownloadToken is cancelled, and its token and any URL-decoded walletLink go to the view
 * model's DownloadPassImage. When the view model sets IsPassImageVisible to true, the pass image
 * grid slides into view. A tap or the custom back key slides it off and clears the flag. The
 * back-key handler is subscribed only between OnAppearing and OnDisappearing.
 */
using System;
using PelraNor.Data;
using PelraNor.ViewModels;
using Microsoft.Maui.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Web;

namespace PelraNor.Views;

public partial class ABDiPassesPage : ContentPage
{
    ABDiPassesViewModel _vm;
    public ABDiPassesPage()
	{
		InitializeComponent();
        // With `as`, _vm is null unless BindingContext is an ABDiPassesViewModel, so the next line
        // needs that type.
        _vm = BindingContext as ABDiPassesViewModel;
        _vm.PropertyChanged += _vm_PropertyChanged;
    }

    private async void _vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ABDiPassesViewModel.IsPassImageVisible))
        {
            if (_vm.IsPassImageVisible)
            {
                await passImageGrid.TranslateTo(0, 0, 250);
            }
        }
    }

    private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if (e.Url.Contains("passDownloadToken"))
        {
            e.Cancel = true;
            // For "…?a=1&passDownloadToken=abc&walletLink=w", this keeps
            // "passDownloadToken=abc&walletLink=w".
            var passDownloadURL = e.Url.Substring(e.Url.IndexOf("passDownloadToken"));
            var walletLink = "";
            var passDownloadToken = "";
            
            if(passDownloadURL.Contains("walletLink"))
            {
                var passDownloadLinkQueryParameters = passDownloadURL.Split("&");
                foreach(var passDownloadLinkQuery in passDownloadLinkQueryParameters)
                {
                    if(passDownloadLinkQuery.Contains("passDownloadToken="))
                        passDownloadToken = passDownloadLinkQuery.Replace("passDownloadToken=", string.Empty);
                    else if(passDownloadLinkQuery.Contains("walletLink"))
                        walletLink = HttpUtility.UrlDecode(passDownloadLinkQuery.Replace("walletLink=", string.Empty));
                }
            }
            else
            {
                // Everything after the name becomes the token, so "passDownloadToken=abc&x=1"
                // yields "abc&x=1".
                passDownloadToken = passDownloadURL.Replace("passDownloadToken=", string.Empty);
            }
            
            _vm.DownloadPassImage(passDownloadToken, walletLink);
        }
    }

    private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
    }

    protected override void OnAppearing()
    {
        try
        {
            NavigationManager.CustomBackKeyLogicNeeded += NavigationManager_CustomBackKeyLogicNeeded;
        }
        catch { }

        base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        try
        {
            // Clears the custom back-key flag as the page leaves.
            NavigationManager.HasCustomBackLogic = false;
            NavigationManager.CustomBackKeyLogicNeeded -= NavigationManager_CustomBackKeyLogicNeeded;
        }
        catch { }

        base.OnDisappearing();
    }

    private void NavigationManager_CustomBackKeyLogicNeeded(object sender, EventArgs e)
    {
        if (_vm.IsPassImageVisible)
        {
            ClosePassImage();
        }
    }

    private void ClosePassGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        ClosePassImage();
    }

    async void ClosePassImage()
    {
        // The grid slides 1300 units down over 250 ms, and only then is the flag cleared.
        await passImageGrid.TranslateTo(0, 1300, 250);
        _vm.IsPassImageVisible = false;
    }
}
