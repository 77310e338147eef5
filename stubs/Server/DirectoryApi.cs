// Stand-in for the association's servers (the real ones cannot be had): the resident directory.
namespace PelraNor.Server
{
    public static class DirectoryApi
    {
        public static void MapDirectoryApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            app.MapGet("/api/directory/{communityId:long}", (long communityId, int startRow, HttpRequest request) =>
                Page(data, request, communityId, "", startRow));

            app.MapGet("/api/directory/{communityId:long}/search", (long communityId, string term, int startRow, HttpRequest request) =>
                Page(data, request, communityId, term ?? "", startRow));

            app.MapPut("/api/directory/{communityId:long}/profile/{userId:long}", (long communityId, long userId, ProfileRequest profile, HttpRequest request) =>
            {
                if (data.SignedInUserId(request) != userId)
                    return Results.Text("Not signed in as this user.", statusCode: StatusCodes.Status401Unauthorized);
                if (!string.IsNullOrEmpty(profile.Email) && !profile.Email.Contains('@'))
                    return Results.Text("Please enter a valid e-mail address.", statusCode: StatusCodes.Status400BadRequest);

                lock (data.Lock)
                {
                    var r = data.Residents.FirstOrDefault(x => x.CommunityId == communityId && x.UserId == userId);
                    if (r == null)
                        return Results.Text("Profile data not found.", statusCode: StatusCodes.Status404NotFound);
                    r.Nickname = profile.Nickname;
                    r.Email = profile.Email;
                    r.CellPhone = profile.CellPhone;
                    r.HomePhone = profile.HomePhone;
                    r.IsListing = profile.IsListing;
                    r.IsEmail = profile.IsEmail;
                    r.IsCellPhone = profile.IsCellPhone;
                    r.IsHomePhone = profile.IsHomePhone;
                    return Results.Ok();
                }
            });

            app.MapGet("/api/directory/{communityId:long}/profile/{userId:long}", (long communityId, long userId, HttpRequest request) =>
            {
                if (data.SignedInUserId(request) != userId)
                    return Results.Text("Not signed in as this user.", statusCode: StatusCodes.Status401Unauthorized);

                lock (data.Lock)
                {
                    var r = data.Residents.FirstOrDefault(x => x.CommunityId == communityId && x.UserId == userId);
                    if (r == null)
                        return Results.Text("Profile data not found.", statusCode: StatusCodes.Status404NotFound);
                    return Results.Json(new
                    {
                        Name = r.FirstName + " " + r.LastName,
                        Address = $"{r.Address}, {r.City}, {r.State}",
                        r.Nickname,
                        r.Email,
                        r.CellPhone,
                        r.HomePhone,
                        r.IsListing,
                        r.IsEmail,
                        r.IsCellPhone,
                        r.IsHomePhone
                    });
                }
            });
        }

        public const int RowsInPage = 100;

        /// <summary>
        /// Up to RowsInPage listed residents from startRow, by last name, whose name or nickname holds
        /// term; Item2 tells whether more follow. Fields a resident keeps private are left out.
        /// </summary>
        static IResult Page(ServerData data, HttpRequest request, long communityId, string term, int startRow)
        {
            var userId = data.SignedInUserId(request);
            if (userId == null || !data.IsMember(userId.Value, communityId))
                return Results.Text("Not a member of this community.", statusCode: StatusCodes.Status403Forbidden);

            lock (data.Lock)
            {
                var rows = data.Residents
                    .Where(r => r.CommunityId == communityId && r.IsListing)
                    .Where(r => $"{r.FirstName} {r.LastName} {r.Nickname}".Contains(term.Trim(), StringComparison.OrdinalIgnoreCase))
                    .OrderBy(r => r.LastName).ThenBy(r => r.FirstName)
                    .ToList();
                var page = rows.Skip(startRow).Take(RowsInPage).Select(r => new
                {
                    Name = r.LastName + ", " + r.FirstName,
                    r.Nickname,
                    r.Address,
                    r.City,
                    r.State,
                    Email = r.IsEmail ? r.Email : null,
                    CellPhone = r.IsCellPhone ? r.CellPhone : null,
                    HomePhone = r.IsHomePhone ? r.HomePhone : null
                }).ToList();
                return Results.Json(new { Item1 = page, Item2 = rows.Count > startRow + RowsInPage });
            }
        }
    }

    public class ProfileRequest
    {
        public string Nickname { get; set; }
        public string Email { get; set; }
        public string CellPhone { get; set; }
        public string HomePhone { get; set; }
        public bool IsListing { get; set; }
        public bool IsEmail { get; set; }
        public bool IsCellPhone { get; set; }
        public bool IsHomePhone { get; set; }
    }

    public partial class ServerData
    {
        public List<ResidentRecord> Residents { get; set; } = new List<ResidentRecord>();
    }

    /// <summary>
    /// A household's listing in a community's directory. UserId is set when the resident uses the
    /// app; the Is* switches say which fields other residents see.
    /// </summary>
    public class ResidentRecord
    {
        public long CommunityId { get; set; }
        public long? UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Nickname { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Email { get; set; }
        public string CellPhone { get; set; }
        public string HomePhone { get; set; }
        public bool IsListing { get; set; }
        public bool IsEmail { get; set; }
        public bool IsCellPhone { get; set; }
        public bool IsHomePhone { get; set; }
    }
}
