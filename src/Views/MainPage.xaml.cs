/*
 * Hosts the app's flyout root page, routes hardware back presses through custom navigation, and
 * runs an app version check shortly after construction.
 */
using PelraNor.Data;
using PelraNor.Helpers;

namespace PelraNor.Views;

public partial class MainPage : FlyoutPage
{
    public MainPage()
    {
        InitializeComponent();
        CheckActualAppVersion();
    }

    protected override bool OnBackButtonPressed()
    {
        // Short-circuits in order, so the base handler and history navigation run only if every
        // earlier handler returns false.
        return NavigationManager.OnBackKeyPressed() || base.OnBackButtonPressed() || NavigationManager.NavigateBackInHistory();
    }

    private async void CheckActualAppVersion()
    {
        // The constructor does not wait for this, so the version check runs 250 ms later.
        await Task.Delay(250);
        CheckAppVersionHelper.ShowUpdateAppDialogIfNeed();
    }
}
