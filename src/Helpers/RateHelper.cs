namespace PelraNor.Helpers;

/// <summary>
/// After a form is sent, asks once whether the user would rate the app in the store.
/// </summary>
public static class RateHelper
{
    const string RateDialogShownKey = "RateDialogShown";

    public static async void ShowRateDialogIfNeed()
    {
        if (Preferences.Default.Get(RateDialogShownKey, false))
            return;
        Preferences.Default.Set(RateDialogShownKey, true);
        await AlertMessageHelper.ShowAlertWithAction("", Localization.Resource.RateAppMessage, Localization.Resource.RateApp, Localization.Resource.NotNow,
            async () => await Launcher.OpenAsync(new Uri("market://details?id=" + AppInfo.Current.PackageName)), null);
    }
}
