/*
 * Shows the view model's tickets URL in a web view that is rebuilt each time that URL changes to
 * anything other than about:blank. The page also uses navigation events to set the view model's
 * busy flag.
 */
using System.ComponentModel;
using Microsoft.Maui.Controls;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class TicketsAndFitnessPage : ContentPage
{
    TicketsAndFitnessViewModel _vm;

    public TicketsAndFitnessPage()
	{
        InitializeComponent();

        // Requires the XAML to set a TicketsAndFitnessViewModel as the binding context before this
        // line; otherwise _vm is null.
        _vm = BindingContext as TicketsAndFitnessViewModel;

        if (_vm.TicketsUrl != "about:blank")
        {
            SetWebView(_vm.TicketsUrl);
        }

        _vm.PropertyChanged += _vm_PropertyChanged;

    }

    private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(_vm.TicketsUrl))
        {
            if (_vm.TicketsUrl != "about:blank")
                SetWebView(_vm.TicketsUrl);
        }
    }

    private void SetWebView(string url)
    {
        // Only the first child is treated as the old web view. Its handlers are removed before it
        // is dropped, so it can no longer change IsBusy.
        if(gridWeb.Children.Count > 0)
        {
            var oldWebView = gridWeb.Children[0] as WebView;

            if(oldWebView is not null)
            {
                oldWebView.Navigated -= WebView_Navigated;
                oldWebView.Navigating -= WebView_Navigating;
                gridWeb.Children.Clear();
            }
        }
        var webView = new WebView();
        webView.Navigating += WebView_Navigating;
        webView.Navigated += WebView_Navigated;
        // Both callers pass _vm.TicketsUrl, so this loads the same URL as the parameter.
        webView.Source = new UrlWebViewSource { Url = _vm.TicketsUrl };
        gridWeb.Children.Add(webView);
    }

    private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Only the first navigation sets IsBusy, but Navigated clears it after every navigation.
        if (_vm.IsFirstLoadWebView)
        {
            _vm.IsBusy = true;
            _vm.IsFirstLoadWebView = false;
        }

    }

    private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        _vm.IsBusy = false;


    }

    private void Button_Clicked(object sender, EventArgs e)
    {
    }
}
