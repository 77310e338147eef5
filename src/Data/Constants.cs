namespace PelraNor.Data;

/// <summary>
/// Every address the app calls, and the menu-feature ids (the FeatureIds of CommunityFeaturesHelper).
/// An address comes from its environment variable, else from the server on this machine.
/// </summary>
public static class Constants
{
    public static string RestUrl => Setting("PELRANOR_REST_URL", "api/");
    public static string IdpUrl => Setting("PELRANOR_IDP_URL", "idp/");

    public const long CommunityeStatementsMenuFeature = 4;
    public const long CommunityRoomScheduleMenuFeature = 7;
    public const long CommunityMembershipCardMenuFeature = 8;
    public const long TicketsAndFitnessMenuFeature = 10;
    public const long CommunityGuestPassesMenuFeature = 11;
    public const long ResidentDirectoryMenuFeature = 16;
    public const long ComplianceConcern_EmailMenuFeature = 18;
    public const long MaintenanceRequest_EmailMenuFeature = 19;
    public const long FeeWaiverMenuFeature = 21;
    public const long ComplianceConcern_SPMenuFeature = 23;
    public const long MaintenanceRequest_SPMenuFeature = 24;
    public const long EntryAccessRequestMenuFeature = 25;
    public const long Etrack_3_0MenuFeature = 30;

    public const int MaxAttachedFilesCount = 10;

    static string Setting(string variable, string path) =>
        Environment.GetEnvironmentVariable(variable) ?? "http://localhost:5080/" + path;

    public const long CommunityFAQMenuFeature = 2;
    public const long ContactsAndLinksMenuFeature = 15;
    public const long PropertyDocumentsMenuFeature = 17;
    public const long ElectionMenuFeature = 26;

    /// <summary>The key of the eTrack 3.0 pre-auth code; the pre-auth page holds the same.</summary>
    public const string AesKey = "PelraNorEtrackPreAuthKey-2026-01";
}
