// Stand-in for the association's servers (the real ones cannot be had): the association pages'
// calls (contacts and links, mail to the manager, contact keys, FAQ, property documents).
using System.Text;

namespace PelraNor.Server
{
    public partial class ServerData
    {
        /// <summary>A community's contacts and links; Type is Text, Phone, ManagerMail, Email or Link.</summary>
        public List<ContactRecord> CommunityContacts { get; set; } = new List<ContactRecord>();
        public List<FaqRecord> CommunityFaq { get; set; } = new List<FaqRecord>();
        public List<PropertyDocumentRecord> PropertyDocuments { get; set; } = new List<PropertyDocumentRecord>();
        /// <summary>Mails the server sent to community managers, oldest first.</summary>
        public List<ManagerMail> ManagerMails { get; } = new List<ManagerMail>();
    }

    public class ContactRecord
    {
        public long CommunityId { get; set; }
        public string Group { get; set; }
        public string Type { get; set; }
        public string Data { get; set; }
    }

    public class FaqRecord
    {
        public long CommunityId { get; set; }
        public string Category { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
    }

    public class PropertyDocumentRecord
    {
        public long CommunityId { get; set; }
        public string DocumentType { get; set; }
        public string FullPath { get; set; }
        public string LocalName { get; set; }
        public DateTime? Modified { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>The document's text; its bytes are what a download gives.</summary>
        public string Text { get; set; }
    }

    public class ManagerMail
    {
        public long CommunityId { get; set; }
        public string Address { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string ReplyTo { get; set; }
    }

    public static class AssociationInfoApi
    {
        public static void MapAssociationInfoApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            // The signed-in member's answer for community id, or the refusal.
            IResult Member(HttpRequest request, long id, Func<IResult> answer)
            {
                var userId = data.SignedInUserId(request);
                if (userId == null)
                    return Results.Text("Not signed in.", statusCode: StatusCodes.Status401Unauthorized);
                if (!data.IsMember(userId.Value, id))
                    return Results.Text("Not a member of this community.", statusCode: StatusCodes.Status403Forbidden);
                lock (data.Lock)
                    return answer();
            }

            // The resident's contact key in the recreation system, or -1 when the resident has none.
            app.MapGet("/api/resident/{residentKey:long}/contactkey", (long residentKey, string email, HttpRequest request) =>
            {
                if (data.SignedInUserId(request) == null)
                    return Results.Text("Not signed in.", statusCode: StatusCodes.Status401Unauthorized);
                var user = data.FindUserByEmail(email);
                lock (data.Lock)
                {
                    var key = data.Memberships.FirstOrDefault(m => m.ResidentKey == residentKey && m.UserId == user?.Id)?.ResidentContactKey;
                    return Results.Text((key ?? -1).ToString());
                }
            });

            app.MapGet("/api/community/{id:long}/contacts", (long id, HttpRequest request) => Member(request, id, () =>
                Results.Json(data.CommunityContacts.Where(c => c.CommunityId == id).Select(c => new { c.Group, c.Type, c.Data }).ToList())));

            app.MapPost("/api/community/{id:long}/manageremail", (long id, ManagerMail mail, HttpRequest request) => Member(request, id, () =>
            {
                if (string.IsNullOrWhiteSpace(mail?.Body))
                    return Results.Text("The message is empty.", statusCode: StatusCodes.Status400BadRequest);
                if (!data.CommunityContacts.Any(c => c.CommunityId == id && c.Type == "ManagerMail" && c.Data == mail.Address))
                    return Results.Text("Not a manager of this community.", statusCode: StatusCodes.Status400BadRequest);
                mail.CommunityId = id;
                data.ManagerMails.Add(mail);
                Console.WriteLine($"(mail to {mail.Address}, reply to {mail.ReplyTo}: {mail.Subject})");
                return Results.Ok();
            }));

            app.MapGet("/api/community/{id:long}/faq", (long id, HttpRequest request) => Member(request, id, () =>
                Results.Json(data.CommunityFaq.Where(f => f.CommunityId == id)
                    .Select(f => new { category = f.Category, question = f.Question, answer = f.Answer }).ToList())));

            app.MapGet("/api/community/{id:long}/propertydocuments", (long id, HttpRequest request) => Member(request, id, () =>
                Results.Json(data.PropertyDocuments.Where(d => d.CommunityId == id)
                    .Select(d => new { d.DocumentType, d.FullPath, d.LocalName, d.Modified, d.ModifiedBy }).ToList())));

            app.MapGet("/api/community/{id:long}/propertydocuments/file", (long id, string path, HttpRequest request) => Member(request, id, () =>
            {
                var document = data.PropertyDocuments.FirstOrDefault(d => d.CommunityId == id && d.FullPath == path);
                return document == null
                    ? Results.NotFound()
                    : Results.Bytes(Encoding.UTF8.GetBytes(document.Text ?? ""), "application/octet-stream");
            }));
        }
    }
}
