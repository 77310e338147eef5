/*
 * Carries one resident's contact details and statement-by-email choice as plain settable
 * properties, keyed by ResidentKey.
 */
using System.Xml.Serialization;

namespace PelraNor.Services;

public class ResidentPreferences
{
    public string? EmailAddress { get; set; }

    public long ResidentKey { get; set; }

    public string? FirstName { get; set; }

    public string? LastName { get; set; }

    public string? StatementViaEmail { get; set; }
}
