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
    public const long CommunityGuestPassesABDiMenuFeature = 27;

    public const long CommunityFAQMenuFeature = 2;
    public const long ContactsAndLinksMenuFeature = 15;
    public const long PropertyDocumentsMenuFeature = 17;
    public const long ElectionMenuFeature = 26;

    /// <summary>The key of the eTrack 3.0 pre-auth code; the pre-auth page holds the same.</summary>
    public const string AesKey = "PelraNorEtrackPreAuthKey-2026-01";

    public const long CreateArchitecturalRequestFeature = 1;
    public const long InvoiceMenuFeature = 3;
    public const long PayAndViewBalanceMenuFeature = 12;
    public const long ComplianceMenuFeature = 13;
    public const long ArchitecturalRequestsMenuFeature = 14;

    // The owner-contact service's vendor accounts (eStatements picks one by RestUrl).
    public static string productionVendor => "pelranor";
    public static string productionPassword => "pelranor";
    public static string testVendor => "pelranor-test";
    public static string testPassword => "pelranor-test";
    /// <summary>
    /// The records service (SOAP), on the REST server's host unless its variable says otherwise.
    /// </summary>
    public static string RecordsServiceUrl => Beside("PELRANOR_RECORDS_URL", "APIService/ExpressoAPIService.asmx");
    public static string ApiUserName => "pelranor-app";
    public static string ApiAccessCode => "records-access-2024";
    public static int ClientId => 42;
    public static string UserType => "Board";
    public const int MaxAttachedFilesCount = 10;
    public const long ContactInfoChangeMenuFeature = 20;
    public const string ComplianceConcernPhoneNumber = "800-555-0199";

    static string Setting(string variable, string path) =>
        Environment.GetEnvironmentVariable(variable) ?? "http://localhost:5080/" + path;

    public static TimeSpan Timeout => TimeSpan.FromSeconds(100);

    /// <summary>
    /// The cloud drives' API bases: from their environment variable, else on the server that
    /// stands in for the association back end.
    /// </summary>
    public static string DropboxUrl => Beside("PELRANOR_DROPBOX_URL", "dropbox/");
    public static string GoogleDriveUrl => Beside("PELRANOR_GOOGLE_DRIVE_URL", "googleapis/");
    /// <summary>The registration page's Terms of Service and Privacy Policy.</summary>
    public static string TermsOfServiceUrl => Beside("PELRANOR_TERMS_URL", "web/terms");
    public static string PrivacyPolicyUrl => Beside("PELRANOR_PRIVACY_URL", "web/privacy");
    /// <summary>Where the drives' sign-in returns to the app.</summary>
    public const string CloudCallbackUrl = "pelranor://oauth";

    static string Beside(string variable, string path) =>
        Environment.GetEnvironmentVariable(variable) ?? new Uri(new Uri(RestUrl), "/" + path).ToString();
}
