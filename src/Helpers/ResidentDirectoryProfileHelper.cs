using System.Net;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Models;

namespace PelraNor.Helpers;

/// <summary>
/// The forms prefill their contact fields from the user's resident directory profile. Without a
/// profile the stored sign-in email is used and the phone stays empty.
/// </summary>
public static class ResidentDirectoryProfileHelper
{
    public class ResidentDirectoryContactInformation
    {
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    public static async Task<ResidentDirectoryContactInformation> GetResidentDirectoryContacts(Community community)
    {
        var contacts = new ResidentDirectoryContactInformation { Email = PropertiesManager.GetValue<string>("Email") };
        try
        {
            var response = await new RestManager().GetResidentDirectoryProfile(community);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var profile = JsonConvert.DeserializeObject<ResidentDirectoryProfile>(await response.Content.ReadAsStringAsync());
                if (!string.IsNullOrEmpty(profile?.Email))
                    contacts.Email = profile.Email;
                contacts.Phone = string.IsNullOrEmpty(profile?.CellPhone) ? profile?.HomePhone : profile.CellPhone;
            }
        }
        catch (HttpRequestException)
        {
        }
        return contacts;
    }
}
