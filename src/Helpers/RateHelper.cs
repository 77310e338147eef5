namespace PelraNor.Helpers;

/// <summary>
/// After a form is sent, asks once whether the user would rate the app in the store.
/// </summary>
public static class RateHelper
{
    public static async void ShowRateDialogIfNeed()
    {
        if (Data.Settings.RateDialogShown)
            return;
        Data.Settings.RateDialogShown = true;
        await AlertMessageHelper.ShowAlertWithAction("", Localization.Resource.RateAppMessage, Localization.Resource.RateApp, Localization.Resource.NotNow,
            async () => await Launcher.OpenAsync(new Uri("market://details?id=" + AppInfo.Current.PackageName)), null);
    }
}
