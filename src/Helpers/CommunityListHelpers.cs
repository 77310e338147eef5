/*
 * Loads the current user's communities from the server on first read and caches them in a static
 * field until ResetCommunityList clears it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using PelraNor.Data;
using PelraNor.Models;
using Newtonsoft.Json;

namespace PelraNor.Helpers;
public class CommunityListHelpers
{
    private static List<Community> _communities;

    public static List<Community> Communities
    {
        get
        {
            if (_communities == null)
            {
                var response = new RestManager().CommunityGetAllByUser(new User { Id = PropertiesManager.GetValue<long>("UserId") });
                // Blocks on .Result, so the first read waits for the whole response body.
                var content = response.Content.ReadAsStringAsync().Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    
                    _communities = JsonConvert.DeserializeObject<List<Community>>(content);
                }
                else
                {
                    // A non-OK status returns an empty list without caching it, so the next read
                    // asks the server again.
                    return new List<Community>();
                }
            }
            
            return _communities;
        }
    }

    public static void ResetCommunityList()
    {
        _communities = null;
    }
}
