// Stand-in for the association's servers (the real ones cannot be had): the back end behind RestManager.
namespace PelraNor.Server
{
    public static class AssociationApi
    {
        public class LoginRequest
        {
            public string Email { get; set; }
            public string Password { get; set; }
        }

        public class VersionRequest
        {
            public int Item1 { get; set; }
            public string Item2 { get; set; }
        }

        public static void MapAssociationApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            app.MapPost("/api/user/login", (LoginRequest login) =>
            {
                var user = data.FindUserByEmail(login?.Email);
                if (user == null || user.Password != login.Password)
                    return Results.Text("Wrong email or password.", statusCode: StatusCodes.Status401Unauthorized);

                var token = data.IssueToken(user.Id);
                lock (data.Lock)
                    return Results.Json(new
                    {
                        user.Id,
                        user.FirstName,
                        user.LastName,
                        user.Email,
                        Token = token,
                        user.StreetAndUnitNumber,
                        user.City,
                        user.State
                    });
            });

            app.MapGet("/api/community/byuser/{userId:long}", (long userId, HttpRequest request) =>
            {
                if (data.SignedInUserId(request) != userId)
                    return Results.Text("Not signed in as this user.", statusCode: StatusCodes.Status401Unauthorized);

                lock (data.Lock)
                {
                    var communities = data.Memberships
                        .Where(m => m.UserId == userId)
                        .Join(data.Communities, m => m.CommunityId, c => c.Id, (m, c) => new
                        {
                            c.Id,
                            c.CommunityId,
                            c.Name,
                            c.Address,
                            m.ResidentKey,
                            c.IsVms,
                            m.Role,
                            c.Office,
                            c.Phone,
                            m.UserId,
                            m.ResidentContactKey
                        })
                        .ToList();
                    return Results.Json(communities);
                }
            });

            app.MapGet("/api/community/{id:long}/features", (long id, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                if (userId == null)
                    return Results.Text("Not signed in.", statusCode: StatusCodes.Status401Unauthorized);
                if (!data.IsMember(userId.Value, id))
                    return Results.Text("Not a member of this community.", statusCode: StatusCodes.Status403Forbidden);

                lock (data.Lock)
                {
                    var features = data.Features
                        .Where(f => f.CommunityId == id)
                        .Select(f => new
                        {
                            f.Id,
                            f.CommunityId,
                            f.Feature,
                            f.IsActive,
                            f.ExceptionText,
                            f.FeatureId,
                            // "~/" stands for this server: the outside pages it stands in for.
                            Endpoint = f.Endpoint.Replace("~/", $"{request.Scheme}://{request.Host}/"),
                            f.SharedSecret
                        })
                        .ToList();
                    return Results.Json(features);
                }
            });

            // The app asks right after sign-in; the answer does not depend on who asks.
            app.MapPost("/api/app/version", (VersionRequest version) =>
            {
                var latest = data.LatestAppVersion;
                if (version.Item1 >= ServerData.VersionNumber(latest))
                    return Results.Text("");
                return Results.Text($"Version {latest} is available. Please update the app.");
            });
        }
    }
}
