// Stand-in for the association's servers (the real ones cannot be had): the resident's account —
// balances and charges, compliance, architectural requests, statement delivery, invoices and the
// membership card.
using System.Text.Json.Serialization;
using System.Xml.Linq;
using Microsoft.AspNetCore.Mvc;

namespace PelraNor.Server
{
    public partial class ServerData
    {
        public List<MembershipCardRecord> MembershipCards { get; set; } = new();
        public List<OwnerContactRecord> OwnerContacts { get; set; } = new();
        public List<BalanceAccountRecord> BalanceAccounts { get; set; } = new();
        public List<ChargeRecord> Charges { get; set; } = new();
        public List<ComplianceRecord> Compliance { get; set; } = new();
        public List<ArchitecturalRequestRecord> ArchitecturalRequests { get; set; } = new();
        public List<InvoiceRecord> Invoices { get; set; } = new();
        /// <summary>Owner notes the app wrote (the XML's fields), newest last.</summary>
        public List<Dictionary<string, string>> ResidentNotes { get; set; } = new();
        /// <summary>Statement-delivery notifications sent, newest last.</summary>
        public List<EstatementsNotification> EstatementsNotifications { get; set; } = new();

        /// <summary>Whether the signed-in user holds the resident key in some community.</summary>
        public bool OwnsResidentKey(HttpRequest request, long residentKey)
        {
            var userId = SignedInUserId(request);
            lock (Lock)
                return userId != null && Memberships.Any(m => m.UserId == userId && m.ResidentKey == residentKey);
        }
    }

    public class MembershipCardRecord
    {
        public long ResidentKey { get; set; }
        public string Email { get; set; }
        public string FullName { get; set; }
        public int Code { get; set; }
    }

    public class OwnerContactRecord
    {
        public string ContactID { get; set; }
        public string ReferenceID { get; set; }
        public string Email { get; set; }
        public string SendMail { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    public class BalanceAccountRecord
    {
        public long ResidentKey { get; set; }
        public double Balance { get; set; }
        public string AccountName { get; set; }
        public int ResidentAccount { get; set; }
        public string SortOrder { get; set; }
    }

    public class ChargeRecord
    {
        public long ResidentKey { get; set; }
        public int ResidentAccount { get; set; }
        public string Description { get; set; }
        public double? Amount { get; set; }
    }

    /// <summary>A compliance item and its steps; closed items are not listed to the resident.</summary>
    public class ComplianceRecord
    {
        public long ResidentKey { get; set; }
        public int ComplianceKey { get; set; }
        public bool Open { get; set; }
        public List<ComplianceStepRecord> Steps { get; set; } = new();
    }

    public class ComplianceStepRecord
    {
        public int ComplianceSequenceKey { get; set; }
        public string Name { get; set; }
        public DateTime ActionDate { get; set; }
        public double Fine { get; set; }
        public string Note { get; set; }
        public string Location { get; set; }
        public string FileName { get; set; }
        public string ImageBase64 { get; set; }
    }

    public class ArchitecturalRequestRecord
    {
        public long ResidentKey { get; set; }
        public long RequestNo { get; set; }
        public DateTime? RequestDate { get; set; }
        public string RequestedBy { get; set; }
        public string Location { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string StatusNotes { get; set; }
        public List<ArchitecturalNoteRecord> Notes { get; set; } = new();
        /// <summary>Names of the files a submission sent (files, colours, plot plans).</summary>
        public List<string> Files { get; set; } = new();
    }

    public class ArchitecturalNoteRecord
    {
        [JsonPropertyName("an_Created")] public DateTime Created { get; set; }
        [JsonPropertyName("an_Note")] public string Note { get; set; }
        [JsonPropertyName("an_Entered")] public DateTime Entered { get; set; }
        [JsonPropertyName("an_FileName")] public string FileName { get; set; }
    }

    public class InvoiceRecord
    {
        public long ResidentKey { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string Description { get; set; }
        public double Amount { get; set; }
        public string Status { get; set; }
    }

    public class EstatementsNotification
    {
        public ResidentPreferencesRecord Previous { get; set; }
        public ResidentPreferencesRecord New { get; set; }
    }

    public class ResidentPreferencesRecord
    {
        public string EmailAddress { get; set; }
        public long ResidentKey { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string StatementViaEmail { get; set; }
    }

    public static class AccountTilesApi
    {
        public class CommunityAndCode
        {
            public CommunityRecord Item1 { get; set; }
            public string Item2 { get; set; }
        }

        public class AttachmentBody
        {
            public string Name { get; set; }
        }

        public class ArchitecturalSubmissionBody
        {
            public CommunityAndResidentKey Community { get; set; }
            public string UserId { get; set; }
            public string RequestType { get; set; }
            public string MaterialsToBeUsed { get; set; }
            public string ColorsToBeUsed { get; set; }
            public string AdditionalNotes { get; set; }
            public List<AttachmentBody> Attachments { get; set; }
            public List<AttachmentBody> ColorFiles { get; set; }
            public List<AttachmentBody> PlotPlans { get; set; }
        }

        public class CommunityAndResidentKey
        {
            public long Id { get; set; }
            public long ResidentKey { get; set; }
        }

        static IResult NotYours() => Results.Text("Not signed in as this resident.", statusCode: StatusCodes.Status401Unauthorized);

        public static void MapAccountTilesApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            // The card is the resident's and must be held under the given e-mail: { "Full Name": code }.
            app.MapGet("/api/membershipcard/{residentKey:long}", (long residentKey, string email, HttpRequest request) =>
            {
                if (!data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                    return Results.Json(data.MembershipCards
                        .Where(c => c.ResidentKey == residentKey && string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase))
                        .ToDictionary(c => c.FullName, c => c.Code));
            });

            // Google Pay's save link for the card with that code (the link carries the card, encoded).
            app.MapPost("/api/membershipcard/gpay", (CommunityAndCode body, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                MembershipCardRecord card;
                lock (data.Lock)
                    card = data.MembershipCards.FirstOrDefault(c => c.Code.ToString() == body?.Item2
                        && data.Memberships.Any(m => m.UserId == userId && m.CommunityId == body.Item1?.Id && m.ResidentKey == c.ResidentKey));
                if (card == null)
                    return Results.Text("No such card.", statusCode: StatusCodes.Status404NotFound);
                var pass = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{card.FullName}|{card.Code}"));
                return Results.Text($"{request.Scheme}://{request.Host}/wallet/save/{Uri.EscapeDataString(pass)}");
            });

            // Statement delivery: "contactId^email^true|false" of the resident's first contact.
            app.MapGet("/api/estatements/{residentKey:long}", (long residentKey, HttpRequest request) =>
            {
                if (!data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                {
                    var contact = data.OwnerContacts.FirstOrDefault(c => c.ReferenceID == residentKey.ToString());
                    if (contact == null)
                        return Results.NotFound();
                    return Results.Text($"{contact.ContactID}^{contact.Email}^{(contact.SendMail == "Yes" ? "true" : "false")}");
                }
            });

            app.MapGet("/api/ownercontacts/{residentKey:long}", (long residentKey, HttpRequest request) =>
            {
                if (!data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                    return Results.Json(data.OwnerContacts.Where(c => c.ReferenceID == residentKey.ToString()).ToList());
            });

            // The body is the contact's XML; its e-mail and statement choice are applied.
            app.MapPost("/api/ownercontact", ([FromBody] string xml, HttpRequest request) =>
            {
                var sent = XElement.Parse(xml);
                string Field(string name) => sent.Element(name)?.Value;
                if (!long.TryParse(Field("ReferenceID"), out var residentKey) || !data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                {
                    var contact = data.OwnerContacts.FirstOrDefault(c => c.ContactID == Field("ContactID") && c.ReferenceID == Field("ReferenceID"));
                    if (contact == null)
                        return Results.NotFound();
                    contact.Email = Field("Email");
                    contact.SendMail = Field("SendMail");
                    return Results.Ok();
                }
            });

            app.MapPost("/api/residentnote", ([FromBody] string xml, HttpRequest request) =>
            {
                var note = XElement.Parse(xml).Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
                if (!long.TryParse(note.GetValueOrDefault("ReferenceID"), out var residentKey) || !data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                    data.ResidentNotes.Add(note);
                return Results.Ok();
            });

            app.MapPost("/api/estatements/notification", (EstatementsNotification sent, HttpRequest request) =>
            {
                if (sent?.New == null || !data.OwnsResidentKey(request, sent.New.ResidentKey))
                    return NotYours();
                lock (data.Lock)
                    data.EstatementsNotifications.Add(sent);
                Console.WriteLine($"(mail to {sent.New.EmailAddress}: statements by e-mail {sent.New.StatementViaEmail})");
                return Results.Ok();
            });

            app.MapGet("/api/balance/{residentKey:long}", (long residentKey, HttpRequest request) =>
            {
                if (!data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                    return Results.Json(data.BalanceAccounts.Where(a => a.ResidentKey == residentKey).OrderBy(a => a.SortOrder)
                        .Select(a => new { a.Balance, a.AccountName, a.ResidentAccount, a.SortOrder }).ToList());
            });

            app.MapGet("/api/charges/{residentKey:long}", (long residentKey, HttpRequest request) =>
            {
                if (!data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                    return Results.Json(data.Charges.Where(c => c.ResidentKey == residentKey)
                        .Select(c => new { c.Description, c.Amount, c.ResidentAccount }).ToList());
            });

            // The steps of the resident's open compliance items, in order.
            app.MapGet("/api/compliance/{residentKey:long}", (long residentKey, HttpRequest request) =>
            {
                if (!data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                    return Results.Json(data.Compliance.Where(c => c.ResidentKey == residentKey && c.Open)
                        .SelectMany(c => c.Steps.Select(s => new { c.ComplianceKey, s.ComplianceSequenceKey, s.Name, s.ActionDate, s.Fine, s.Note, s.Location, s.FileName, s.ImageBase64 }))
                        .OrderBy(s => s.ComplianceKey).ThenBy(s => s.ActionDate).ToList());
            });

            app.MapGet("/api/architecturalrequests/{residentKey:long}", (long residentKey, HttpRequest request) =>
            {
                if (!data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                    return Results.Json(data.ArchitecturalRequests.Where(r => r.ResidentKey == residentKey).OrderByDescending(r => r.RequestNo).ToList());
            });

            // A new request, listed as "Submitted" from now on. The request type is required.
            app.MapPost("/api/architecturalrequests", (ArchitecturalSubmissionBody sent, HttpRequest request) =>
            {
                var residentKey = sent?.Community?.ResidentKey ?? -1;
                if (!data.OwnsResidentKey(request, residentKey) || sent.UserId != data.SignedInUserId(request).ToString())
                    return NotYours();
                if (string.IsNullOrWhiteSpace(sent.RequestType))
                    return Results.BadRequest("The request type is required.");
                lock (data.Lock)
                {
                    var user = data.Users.First(u => u.Id.ToString() == sent.UserId);
                    var record = new ArchitecturalRequestRecord
                    {
                        ResidentKey = residentKey,
                        RequestNo = data.ArchitecturalRequests.Select(r => r.RequestNo).DefaultIfEmpty(1000).Max() + 1,
                        RequestDate = DateTime.Today,
                        RequestedBy = user.FirstName + " " + user.LastName,
                        Location = user.StreetAndUnitNumber,
                        Description = string.Join("; ", new[] { sent.RequestType, sent.MaterialsToBeUsed, sent.ColorsToBeUsed, sent.AdditionalNotes }.Where(t => !string.IsNullOrWhiteSpace(t))),
                        Status = "Submitted",
                        StatusNotes = "N/A",
                        Files = new[] { sent.Attachments, sent.ColorFiles, sent.PlotPlans }.Where(l => l != null).SelectMany(l => l).Select(a => a.Name).ToList()
                    };
                    data.ArchitecturalRequests.Add(record);
                    return Results.Json(record.RequestNo);
                }
            });

            app.MapGet("/api/invoices/{residentKey:long}", (long residentKey, HttpRequest request) =>
            {
                if (!data.OwnsResidentKey(request, residentKey))
                    return NotYours();
                lock (data.Lock)
                    return Results.Json(data.Invoices.Where(i => i.ResidentKey == residentKey).OrderByDescending(i => i.InvoiceDate)
                        .Select(i => new { i.InvoiceNumber, i.InvoiceDate, i.Description, i.Amount, i.Status }).ToList());
            });
        }
    }
}
