// Stand-in for the association's servers (the real ones cannot be had): the dwelling guest-pass
// system behind RestManager, and the guest pass portal (ABDi) with its pass images.
using System.Net;

namespace PelraNor.Server
{
    public static class GuestPassApi
    {
        public class GuestInfo
        {
            public string PassTypeID { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string StartDate { get; set; }
            public string EndDate { get; set; }
            public string Email { get; set; }
            public bool Restricted { get; set; }
        }

        public class Transport
        {
            public int CommunityId { get; set; }
            public int HomeId { get; set; }
            public int UserId { get; set; }
            public string GuestId { get; set; }
            public GuestInfo GuestInfo { get; set; }
            public string AuthString { get; set; }
        }

        public static void MapGuestPassApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            app.MapGet("/api/dwelling/{communityId:long}/auth", (long communityId, HttpRequest request) =>
            {
                var dwelling = data.DwellingOf(request, communityId);
                if (dwelling == null)
                    return Results.Text("No dwelling for this user.", statusCode: StatusCodes.Status404NotFound);
                var auth = IdentityApi.NewCode();
                lock (data.Lock)
                    data.DwellingAuth[auth] = dwelling;
                return Results.Text(auth);
            });

            app.MapGet("/api/dwelling/{communityId:long}/data", (long communityId, HttpRequest request) =>
            {
                var d = data.DwellingOf(request, communityId);
                if (d == null)
                    return Results.Text("No dwelling for this user.", statusCode: StatusCodes.Status404NotFound);
                return Results.Json(new { d.DLCommunityKey, d.DLCommunityId, d.DLHomeId, d.DLUserId });
            });

            app.MapPost("/api/dwelling/guests", (Transport t) => data.ForHome(t, d =>
                Results.Json(new { Guests = data.DwellingGuests.Where(g => g.HomeID == d.DLHomeId).Select(g => data.GuestJson(g)).ToList() })));

            app.MapPost("/api/dwelling/passtypes", (Transport t) => data.ForHome(t, d =>
                Results.Json(data.DwellingPassTypes.Where(p => p.DLCommunityId == d.DLCommunityId)
                    .Select(p => new { p.PassTypeID, p.Name, p.DaysPermitted }).ToList())));

            app.MapPost("/api/dwelling/guest", (Transport t) => data.ForHome(t, d =>
            {
                var info = t.GuestInfo;
                var type = data.DwellingPassTypes.FirstOrDefault(p => p.DLCommunityId == d.DLCommunityId && p.PassTypeID == info?.PassTypeID);
                if (string.IsNullOrWhiteSpace(info?.FirstName) || string.IsNullOrWhiteSpace(info.LastName) || type == null
                    || !DateTime.TryParse(info.StartDate, out var start) || !DateTime.TryParse(info.EndDate, out var end))
                    return Results.Text("Pass type, names and dates are required.", statusCode: StatusCodes.Status400BadRequest);
                if (end < start || (end - start).Days >= type.DaysPermitted)
                    return Results.Text($"A {type.Name} lasts at most {type.DaysPermitted} day(s).", statusCode: StatusCodes.Status400BadRequest);

                var guest = t.GuestId == null ? new DwellingGuestRecord { HomeID = d.DLHomeId } : data.DwellingGuests.FirstOrDefault(g => g.GuestID == t.GuestId && g.HomeID == d.DLHomeId);
                if (guest == null)
                    return Results.Text("Guest not found.", statusCode: StatusCodes.Status404NotFound);
                if (t.GuestId == null)
                {
                    guest.GuestID = (data.DwellingGuests.Select(g => int.Parse(g.GuestID)).DefaultIfEmpty(0).Max() + 1).ToString();
                    data.DwellingGuests.Add(guest);
                }
                guest.PassTypeID = type.PassTypeID;
                guest.FirstName = info.FirstName;
                guest.LastName = info.LastName;
                guest.StartDate = start;
                guest.EndDate = end;
                guest.Email = info.Email;
                guest.Restricted = info.Restricted;
                return Results.Json(data.GuestJson(guest));
            }));

            app.MapPost("/api/dwelling/guest/revoke", (Transport t) => data.ForHome(t, d =>
                data.DwellingGuests.RemoveAll(g => g.GuestID == t.GuestId && g.HomeID == d.DLHomeId) > 0
                    ? Results.Ok()
                    : Results.Text("Guest not found.", statusCode: StatusCodes.Status404NotFound)));

            // A guest without an e-mail address gets no pass: the answer then has no PassID.
            app.MapPost("/api/dwelling/epass", (Transport t) => data.ForHome(t, d =>
            {
                var guest = data.DwellingGuests.FirstOrDefault(g => g.GuestID == t.GuestId && g.HomeID == d.DLHomeId);
                if (guest == null || string.IsNullOrEmpty(guest.Email))
                    return Results.Json(new Dictionary<string, string> { ["Error"] = "The guest has no e-mail address." });
                var pass = new SentEpassRecord { PassID = "EP" + (data.SentEpasses.Count + 1000), GuestID = guest.GuestID, Email = guest.Email };
                data.SentEpasses.Add(pass);
                Console.WriteLine($"(e-pass {pass.PassID} mailed to {pass.Email})");
                return Results.Json(new Dictionary<string, string> { ["PassID"] = pass.PassID });
            }));

            // The portal's own page: a link for each pass of the community.
            app.MapGet("/abdi/portal/{communityId:long}", (long communityId) =>
            {
                lock (data.Lock)
                {
                    var links = data.AbdiPasses.Where(p => p.CommunityId == communityId)
                        .Select(p => $"<li><a href=\"/abdi/portal/{communityId}/pass?passDownloadToken={WebUtility.UrlEncode(p.Token)}\">{WebUtility.HtmlEncode(p.Guest)}</a></li>");
                    return Results.Content($"<html><body><h1>Guest Passes</h1><ul>{string.Concat(links)}</ul></body></html>", "text/html");
                }
            });

            app.MapGet("/api/abdi/{communityId:long}/pass/{token}", (long communityId, string token, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                if (userId == null || !data.IsMember(userId.Value, communityId))
                    return Results.Text("Not a member of this community.", statusCode: StatusCodes.Status403Forbidden);
                lock (data.Lock)
                {
                    var pass = data.AbdiPasses.FirstOrDefault(p => p.CommunityId == communityId && p.Token == token);
                    return pass == null
                        ? Results.Text("No such pass.", statusCode: StatusCodes.Status404NotFound)
                        : Results.Bytes(Convert.FromBase64String(pass.Image), "image/png");
                }
            });
        }
    }

    public partial class ServerData
    {
        public List<DwellingRecord> Dwellings { get; set; } = new List<DwellingRecord>();
        public List<DwellingPassTypeRecord> DwellingPassTypes { get; set; } = new List<DwellingPassTypeRecord>();
        public List<DwellingGuestRecord> DwellingGuests { get; set; } = new List<DwellingGuestRecord>();
        public List<AbdiPassRecord> AbdiPasses { get; set; } = new List<AbdiPassRecord>();
        /// <summary>E-passes mailed to guests, newest last.</summary>
        public List<SentEpassRecord> SentEpasses { get; } = new List<SentEpassRecord>();

        /// <summary>Auth strings handed out by the dwelling system: auth -> dwelling.</summary>
        public Dictionary<string, DwellingRecord> DwellingAuth { get; } = new Dictionary<string, DwellingRecord>();

        public DwellingRecord DwellingOf(HttpRequest request, long communityId)
        {
            var userId = SignedInUserId(request);
            lock (Lock)
                return Dwellings.FirstOrDefault(d => d.UserId == userId && d.CommunityId == communityId);
        }

        /// <summary>Runs answer for the dwelling whose auth string, community and home the call carries.</summary>
        public IResult ForHome(GuestPassApi.Transport t, Func<DwellingRecord, IResult> answer)
        {
            lock (Lock)
            {
                if (t?.AuthString == null || !DwellingAuth.TryGetValue(t.AuthString, out var d) || d.DLCommunityId != t.CommunityId || d.DLHomeId != t.HomeId)
                    return Results.Text("Not authorized for this home.", statusCode: StatusCodes.Status401Unauthorized);
                return answer(d);
            }
        }

        public object GuestJson(DwellingGuestRecord g) => new
        {
            g.GuestID,
            HomeID = g.HomeID.ToString(),
            g.PassTypeID,
            DaysPermitted = DwellingPassTypes.FirstOrDefault(p => p.PassTypeID == g.PassTypeID)?.DaysPermitted.ToString(),
            g.FirstName,
            g.LastName,
            g.StartDate,
            g.EndDate,
            g.Email,
            Restricted = g.Restricted.ToString()
        };
    }

    /// <summary>A user's home in the dwelling system of a community (CommunityId is the community's Id).</summary>
    public class DwellingRecord
    {
        public long CommunityId { get; set; }
        public long UserId { get; set; }
        public string DLCommunityKey { get; set; }
        public int DLCommunityId { get; set; }
        public int DLHomeId { get; set; }
        public int DLUserId { get; set; }
    }

    public class DwellingPassTypeRecord
    {
        public int DLCommunityId { get; set; }
        public string PassTypeID { get; set; }
        public string Name { get; set; }
        public int DaysPermitted { get; set; }
    }

    public class DwellingGuestRecord
    {
        public string GuestID { get; set; }
        public int HomeID { get; set; }
        public string PassTypeID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Email { get; set; }
        public bool Restricted { get; set; }
    }

    public class SentEpassRecord
    {
        public string PassID { get; set; }
        public string GuestID { get; set; }
        public string Email { get; set; }
    }

    /// <summary>A pass on the guest pass portal: its download token and its image (base64 PNG).</summary>
    public class AbdiPassRecord
    {
        public long CommunityId { get; set; }
        public string Token { get; set; }
        public string Guest { get; set; }
        public string Image { get; set; }
    }
}
