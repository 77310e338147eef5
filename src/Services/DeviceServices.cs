namespace PelraNor.Services;

/// <summary>
/// The device's biometric check (fingerprint or face); the platform registers it with the
/// DependencyService.
/// </summary>
public interface IFingerprintService
{
    Task<bool> AuthenticateAsync(string reason);
}

/// <summary>Whether the user allows this app's notifications in the device's settings.</summary>
public interface INotificationSettingsService
{
    bool AreNotificationsEnabled { get; }
}
