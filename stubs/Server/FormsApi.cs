// Stand-in for the association's servers (the real ones cannot be had): the forms residents send.
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace PelraNor.Server
{
    public static class FormsApi
    {
        /// <summary>Each form's kind (its path) and the fields it must carry.</summary>
        static readonly Dictionary<string, string[]> Required = new Dictionary<string, string[]>
        {
            ["complianceconcern"] = new[] { "DaytimePhone", "EmailAddress", "NonComplianceAddress", "Description" },
            ["maintenancerequest"] = new[] { "DaytimePhone", "EmailAddress", "MaintenanceLocation", "Description" },
            ["feewaiver"] = new[] { "FeeType", "Amount", "EmailAddress", "ReasonForRequest" },
            ["entryaccessrequest"] = new[] { "DaytimePhone", "EmailAddress", "SelectedEntryAccessitem" }
        };

        public static void MapFormsApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            app.MapGet("/api/forms/history/{communityId:long}", (long communityId, bool maintenance, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                if (userId == null)
                    return Results.Text("Not signed in.", statusCode: StatusCodes.Status401Unauthorized);
                var kind = maintenance ? "maintenancerequest" : "complianceconcern";
                lock (data.Lock)
                    return Results.Json(data.Forms
                        .Where(f => f.Kind == kind && f.CommunityId == communityId && f.UserId == userId)
                        .OrderByDescending(f => f.Created)
                        .Select(f => new { f.Created, f.Status, f.Description })
                        .ToList());
            });

            app.MapGet("/api/forms/contactinfo/{communityId:long}", (long communityId, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                if (userId == null || !data.IsMember(userId.Value, communityId))
                    return Results.Text("Not a member of this community.", statusCode: StatusCodes.Status403Forbidden);
                lock (data.Lock)
                {
                    var info = data.ContactInfos.FirstOrDefault(c => c.UserId == userId && c.CommunityId == communityId);
                    if (info != null)
                        return Results.Json(info);
                    // Nothing changed yet: what the user signed up with.
                    var user = data.Users.First(u => u.Id == userId);
                    return Results.Json(new ContactInfoRecord { EmailAddress = user.Email, NewAddress = user.StreetAndUnitNumber, NewCity = user.City, NewState = user.State });
                }
            });

            app.MapPost("/api/forms/contactinfo", (ContactInfoRecord info, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                var communityId = info?.Community?["Id"]?.GetValue<long>();
                if (userId == null || communityId == null || !data.IsMember(userId.Value, communityId.Value))
                    return Results.Text("Not a member of this community.", statusCode: StatusCodes.Status403Forbidden);
                if (string.IsNullOrWhiteSpace(info.EmailAddress) || string.IsNullOrWhiteSpace(info.NewAddress))
                    return Results.Text("E-mail and address are required.", statusCode: StatusCodes.Status400BadRequest);
                info.UserId = userId.Value;
                info.CommunityId = communityId.Value;
                info.Community = null;
                lock (data.Lock)
                {
                    data.ContactInfos.RemoveAll(c => c.UserId == userId && c.CommunityId == communityId);
                    data.ContactInfos.Add(info);
                }
                return Results.Ok();
            });

            app.MapPost("/api/forms/{kind}", (string kind, JsonObject form, HttpRequest request) =>
            {
                if (!Required.TryGetValue(kind, out var fields))
                    return Results.NotFound();
                var userId = data.SignedInUserId(request);
                var communityId = form?["Community"]?["Id"]?.GetValue<long>();
                if (userId == null || communityId == null || !data.IsMember(userId.Value, communityId.Value))
                    return Results.Text("Not a member of this community.", statusCode: StatusCodes.Status403Forbidden);
                var missing = fields.FirstOrDefault(f => string.IsNullOrWhiteSpace(form[f]?.ToString()));
                if (missing != null)
                    return Results.Text(missing + " is required.", statusCode: StatusCodes.Status400BadRequest);
                lock (data.Lock)
                    data.Forms.Add(new FormRecord
                    {
                        Kind = kind,
                        CommunityId = communityId.Value,
                        UserId = userId.Value,
                        Created = DateTime.Now,
                        Description = (form["Description"] ?? form["ReasonForRequest"])?.ToString(),
                        Form = form
                    });
                return Results.Ok();
            });
        }
    }

    public partial class ServerData
    {
        public List<FormRecord> Forms { get; set; } = new List<FormRecord>();
        public List<ContactInfoRecord> ContactInfos { get; set; } = new List<ContactInfoRecord>();
    }

    /// <summary>A form as sent (Form holds its JSON, attachments in base64); Kind is its path.</summary>
    public class FormRecord
    {
        public string Kind { get; set; }
        public long CommunityId { get; set; }
        public long UserId { get; set; }
        public DateTime Created { get; set; }
        public string Status { get; set; } = "Submitted";
        public string Description { get; set; }
        public JsonObject Form { get; set; }
    }

    /// <summary>A resident's contact information in one community, as the app's ChangeofAddress sends it.</summary>
    public class ContactInfoRecord
    {
        public JsonObject Community { get; set; }
        [JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
        public long UserId { get; set; }
        public long CommunityId { get; set; }
        public string DaytimePhone { get; set; }
        public string CellPhone { get; set; }
        public string EmailAddress { get; set; }
        public string NewAddress { get; set; }
        public string NewAddress2 { get; set; }
        public string NewCity { get; set; }
        public string NewState { get; set; }
        public string NewZip { get; set; }
    }
}
