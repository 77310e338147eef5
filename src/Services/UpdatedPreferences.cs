/*
 * Pairs a resident's preferences as they were before a change and after it.
 */
using System.Xml.Serialization;

namespace PelraNor.Services;

public class UpdatedPreferences
{
    public ResidentPreferences Previous { get; set; }

    public ResidentPreferences New { get; set; }
}
