// Stand-in for the outside web pages the app opens in a web view (terms and privacy, elections,
// tickets and fitness, room schedule, the eTrack 3.0 pre-auth redirect): small pages that check
// what the app signs or encrypts.
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PelraNor.Server
{
    public partial class ServerData
    {
        public List<ElectionRecord> Elections { get; set; } = new List<ElectionRecord>();
    }

    public class ElectionRecord
    {
        public string CommunityId { get; set; }
        public string Title { get; set; }
        public DateTime Closes { get; set; }
    }

    public static class WebPages
    {
        /// <summary>The key of the pre-auth code, the same as the app's Constants.AesKey.</summary>
        public const string AesKey = "PelraNorEtrackPreAuthKey-2026-01";

        public static void MapWebPages(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            IResult Page(string title, string body) => Results.Content(
                $"<html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>",
                "text/html");

            app.MapGet("/web/terms", () => Page("Terms of Service", "<p>The terms of the association app.</p>"));
            app.MapGet("/web/privacy", () => Page("Privacy Policy", "<p>How the association app keeps your data.</p>"));

            app.MapGet("/web/elections/{site}", (string site) =>
            {
                lock (data.Lock)
                {
                    var community = data.Communities.FirstOrDefault(c => c.CommunityId == site);
                    if (community == null)
                        return Results.NotFound();
                    var items = data.Elections.Where(e => e.CommunityId == site)
                        .Select(e => $"<li>{WebUtility.HtmlEncode(e.Title)} (closes {e.Closes:MMMM d, yyyy})</li>");
                    return Page("Active elections of " + community.Name, "<ul>" + string.Concat(items) + "</ul>");
                }
            });

            // Signed as the app does it: SHA-256 hex of the upper-cased contact key, the time in
            // Unix milliseconds and the community's TicketsAndFitness shared secret; a link is
            // good for five minutes.
            app.MapGet("/web/tickets", (string site, string vmsid, string time, string auth) =>
            {
                lock (data.Lock)
                {
                    var community = data.Communities.FirstOrDefault(c => c.CommunityId == site);
                    var feature = data.Features.FirstOrDefault(f => f.CommunityId == community?.Id && f.FeatureId == 10);
                    if (feature == null || vmsid == null || !long.TryParse(time, out var ms))
                        return Results.Text("Bad link.", statusCode: StatusCodes.Status400BadRequest);
                    var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(vmsid.ToUpper() + time + feature.SharedSecret))).ToLowerInvariant();
                    if (!string.Equals(hash, auth, StringComparison.OrdinalIgnoreCase))
                        return Results.Text("Wrong signature.", statusCode: StatusCodes.Status403Forbidden);
                    if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - ms) > 5 * 60 * 1000)
                        return Results.Text("The link has expired.", statusCode: StatusCodes.Status403Forbidden);
                    return Page("Recreation and tickets of " + community.Name, $"<p>Signed in as contact {WebUtility.HtmlEncode(vmsid)}.</p>");
                }
            });

            app.MapGet("/web/roomschedule/{site}/{date}", (string site, string date) =>
            {
                lock (data.Lock)
                {
                    var community = data.Communities.FirstOrDefault(c => c.CommunityId == site);
                    if (community == null || !DateTime.TryParseExact(date, "MMddyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                        return Results.NotFound();
                    return Page($"Room schedule of {community.Name} for {day.ToString("dddd, MMMM d, yyyy", CultureInfo.InvariantCulture)}", "<p>All rooms are free.</p>");
                }
            });

            // The code is the app's user data as JSON, AES-256-CBC under AesKey with the IV in
            // front, in URL-safe Base64. It is good only for a member with that contact key.
            app.MapGet("/idp/mobileclient/preauthredirect", (string code) =>
            {
                PreAuthUser user;
                try
                {
                    var bytes = Convert.FromBase64String(code.Replace('-', '+').Replace('_', '/').PadRight((code.Length + 3) / 4 * 4, '='));
                    using var aes = Aes.Create();
                    aes.Key = Encoding.UTF8.GetBytes(AesKey);
                    var plain = aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16));
                    user = JsonSerializer.Deserialize<PreAuthUser>(plain);
                }
                catch
                {
                    return Results.Text("Bad code.", statusCode: StatusCodes.Status400BadRequest);
                }
                lock (data.Lock)
                {
                    var known = data.Users.Any(u => u.Id == user.UserId && u.Email == user.Email)
                        && data.Memberships.Any(m => m.UserId == user.UserId && m.ResidentKey == user.ResidentKey && m.ResidentContactKey == user.ResidentContactKey);
                    if (!known)
                        return Results.Text("Unknown resident.", statusCode: StatusCodes.Status403Forbidden);
                    return Page("eTrack 3.0", WebUtility.HtmlEncode($"Signed in as {user.FirstName} {user.LastName}, contact {user.ResidentContactKey} of {user.CommunityId}."));
                }
            });
        }

        class PreAuthUser
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Email { get; set; }
            public long UserId { get; set; }
            public long ResidentKey { get; set; }
            public int ResidentContactKey { get; set; }
            public string CommunityId { get; set; }
        }
    }
}
