using PelraNor.Data;

namespace PelraNor.Helpers;

/// <summary>
/// What the server knows about the signed-in resident beyond the community list.
/// </summary>
public static class CurrentUserAdditionalDataHelper
{
    /// <summary>The resident's contact key for the recreation portals, or -1 when there is none.</summary>
    public static async Task<int> GetResidentContactKey(long residentKey, string email)
    {
        try
        {
            var response = await new RestManager().GetResidentContactKey(residentKey, email);
            if (response.IsSuccessStatusCode && int.TryParse(await response.Content.ReadAsStringAsync(), out var key))
                return key;
        }
        catch
        {
        }
        return -1;
    }
}
