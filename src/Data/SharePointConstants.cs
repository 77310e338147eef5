using System.Net;
using Newtonsoft.Json;
using PelraNor.Models;

namespace PelraNor.Data;

/// <summary>
/// The board tasks' lookup lists. Users and terms come from the server and stay null until a load
/// succeeds; the others are fixed.
/// </summary>
public static class SharePointConstants
{
    public static List<TaxonomyItem> Users { get; set; }
    public static List<TaxonomyItem> CommunityCommittees { get; set; }
    public static List<TaxonomyItem> CommunityBoardTaskTypes { get; set; }

    public static List<string> Priorities { get; } = new List<string> { "Low", "Normal", "High" };
    public static List<string> Reoccurrences { get; } = new List<string> { "None", "Weekly", "Monthly", "Quarterly", "Yearly" };
    public static List<string> InternalTaskStatuses { get; } = new List<string> { "Pending Board Approval", "In Progress", "Completed" };

    /// <summary>
    /// The users of the selected community's office.
    /// </summary>
    public static async Task InitUsers()
    {
        var office = PropertiesManager.GetValue<Community>("Community")?.Office;
        var response = await new RestManager().GetSharePointUsersFromOfficeAsync(office);
        if (response.StatusCode == HttpStatusCode.OK)
            Users = JsonConvert.DeserializeObject<List<TaxonomyItem>>(await response.Content.ReadAsStringAsync());
    }

    public static async Task InitTerms()
    {
        var response = await new RestManager().GetSharePointTermsAsync();
        if (response.StatusCode == HttpStatusCode.OK)
        {
            var terms = JsonConvert.DeserializeAnonymousType(await response.Content.ReadAsStringAsync(),
                new { Committees = new List<TaxonomyItem>(), TaskTypes = new List<TaxonomyItem>() });
            CommunityBoardTaskTypes = terms.TaskTypes;
            CommunityCommittees = terms.Committees;
        }
    }
}
