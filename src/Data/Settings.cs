/*
 * Keeps a few values in the platform Preferences store, each under a key equal to its property
 * name, so they survive app restarts. The string properties read null when the key is absent and
 * write through Set. The int and bool properties write directly and read 0 or false until first
 * set.
 */
namespace PelraNor.Data;

/// <summary>
/// Values kept on the device between starts.
/// </summary>
public static class Settings
{
    public static string LastEmail
    {
        get => Preferences.Default.Get(nameof(LastEmail), (string)null);
        set => Set(nameof(LastEmail), value);
    }

    public static string LastPassword
    {
        get => Preferences.Default.Get(nameof(LastPassword), (string)null);
        set => Set(nameof(LastPassword), value);
    }

    public static string LastCommunityIdForUser
    {
        get => Preferences.Default.Get(nameof(LastCommunityIdForUser), (string)null);
        set => Set(nameof(LastCommunityIdForUser), value);
    }

    public static string PropertyDocumentsDates
    {
        get => Preferences.Default.Get(nameof(PropertyDocumentsDates), (string)null);
        set => Set(nameof(PropertyDocumentsDates), value);
    }

    public static int RunsToShowAppUpdateMessage
    {
        get => Preferences.Default.Get(nameof(RunsToShowAppUpdateMessage), 0);
        set => Preferences.Default.Set(nameof(RunsToShowAppUpdateMessage), value);
    }

    public static bool RateDialogShown
    {
        get => Preferences.Default.Get(nameof(RateDialogShown), false);
        set => Preferences.Default.Set(nameof(RateDialogShown), value);
    }

    public static bool UseFingerprintAuthentication
    {
        get => Preferences.Default.Get(nameof(UseFingerprintAuthentication), false);
        set => Preferences.Default.Set(nameof(UseFingerprintAuthentication), value);
    }

    static void Set(string key, string value)
    {
        // A null value removes the key, so the next read gets the getter's null default back.
        if (value == null)
            Preferences.Default.Remove(key);
        else
            Preferences.Default.Set(key, value);
    }
}
