// Stand-in for the association's servers (the real ones cannot be had): the resident directory.
namespace PelraNor.Server
{
    public static class DirectoryApi
    {
        public static void MapDirectoryApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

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
