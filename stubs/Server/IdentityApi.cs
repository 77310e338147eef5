// Stand-in for the identity server (the real one cannot be had): registration, one-time links,
// Apple sign-in and the `user/...` calls of RegistrationCompletionViewModel. What it would mail or
// text goes to an outbox: printed, kept, and listed by GET /idp/outbox.
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Mvc;

namespace PelraNor.Server
{
    public static class IdentityApi
    {
        /// <summary>The app signs ChangePasswordFromIdp with this secret (RegistrationCompletionViewModel).</summary>
        const string ControlSecret = "CONTROL_SECRET_PLACEHOLDER";

        public class RegistrationRequest
        {
            public string Email { get; set; }
            public long ResidentKey { get; set; }
            public int ContactKey { get; set; }
            public string Method { get; set; }
            public string Code { get; set; }
            public string Phone { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Password { get; set; }
            public string NewPassword { get; set; }
            public string Token { get; set; }
        }

        static IResult Answer(bool ok, string message, int status = StatusCodes.Status200OK) =>
            Results.Json(new { IsSuccess = ok, Message = message }, statusCode: status);

        public static void MapIdentityApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            app.MapGet("/idp/outbox", () => { lock (data.Lock) return Results.Json(data.Outbox.ToList()); });

            app.MapPost("/idp/register/email", (RegistrationRequest r) =>
            {
                if (data.FindUserByEmail(r.Email) != null)
                    return Answer(false, "This email address is already registered. Sign in, or use Forgot Password.", StatusCodes.Status409Conflict);
                var contact = data.FindContact(c => string.Equals(c.Email, r.Email, StringComparison.OrdinalIgnoreCase));
                if (contact == null)
                    return Answer(false, "This email address was not found.", StatusCodes.Status404NotFound);
                data.MailCompletionLink(contact);
                return Answer(true, $"We have sent an email to {contact.Email} with a link to complete your registration.");
            });

            app.MapGet("/idp/register/contacts/{residentKey:long}", (long residentKey) =>
            {
                lock (data.Lock)
                {
                    var options = data.ResidentContacts.Where(c => c.ResidentKey == residentKey)
                        .SelectMany(c => new[]
                        {
                            string.IsNullOrEmpty(c.Email) ? null : new { c.ContactKey, Method = "Email", Text = "Email: " + c.Email[0] + "***" + c.Email[c.Email.IndexOf('@')..] },
                            string.IsNullOrEmpty(c.Phone) ? null : new { c.ContactKey, Method = "Phone", Text = "Text: ***-***-" + c.Phone[^4..] }
                        })
                        .Where(o => o != null)
                        .ToList();
                    return options.Count == 0
                        ? Answer(false, "We could not find this account number. Please check it and try again.", StatusCodes.Status404NotFound)
                        : Results.Json(options);
                }
            });

            app.MapPost("/idp/register/confirm", (RegistrationRequest r) =>
            {
                var contact = data.FindContact(c => c.ResidentKey == r.ResidentKey && c.ContactKey == r.ContactKey);
                if (contact == null)
                    return Answer(false, "This contact was not found.", StatusCodes.Status404NotFound);
                if (r.Method == "Phone")
                {
                    var code = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
                    lock (data.Lock)
                        data.SmsCodes[(contact.ResidentKey, contact.ContactKey)] = code;
                    data.Send(contact.Phone, "Confirmation code", $"Your registration code is {code}.", null, code);
                    return Answer(true, "We have sent a code to your phone.");
                }
                if (data.FindUserByEmail(contact.Email) != null)
                    return Answer(false, "This email address is already registered. Sign in, or use Forgot Password.", StatusCodes.Status409Conflict);
                data.MailCompletionLink(contact);
                return Answer(true, "We have sent an email with a link to complete your registration.");
            });

            app.MapPost("/idp/register/code", (RegistrationRequest r) => data.CheckSmsCode(r.ResidentKey, r.ContactKey, r.Code)
                ? Answer(true, "The code is confirmed.")
                : Answer(false, "The code is not correct. Please check it and try again.", StatusCodes.Status400BadRequest));

            app.MapPost("/idp/register/newemail", (RegistrationRequest r) =>
            {
                if (!data.CheckSmsCode(r.ResidentKey, r.ContactKey, r.Code))
                    return Answer(false, "The code is not correct. Please start again.", StatusCodes.Status400BadRequest);
                if (data.FindUserByEmail(r.Email) != null)
                    return Answer(false, "This email address is already registered. Sign in, or use Forgot Password.", StatusCodes.Status409Conflict);
                var contact = data.FindContact(c => c.ResidentKey == r.ResidentKey && c.ContactKey == r.ContactKey);
                lock (data.Lock)
                {
                    contact.Email = r.Email;
                    data.SmsCodes.Remove((r.ResidentKey, r.ContactKey));
                }
                data.MailCompletionLink(contact);
                return Answer(true, $"We have sent an email to {r.Email} with a link to complete your registration.");
            });

            app.MapPost("/idp/register/callback", (RegistrationRequest r) =>
            {
                if (data.FindContact(c => c.ResidentKey == r.ResidentKey) == null)
                    return Answer(false, "We could not find this account number.", StatusCodes.Status404NotFound);
                data.Send("customer.service@example.com", "Registration call back",
                    $"Please call the resident of account {r.ResidentKey} at {r.Phone} to complete registration.", null, null);
                return Answer(true, $"Thank you. Customer service will call you at {r.Phone}.");
            });

            app.MapPost("/api/user/decodecontactdata", ([FromBody] string code) =>
            {
                ResidentContactRecord contact;
                lock (data.Lock)
                    contact = data.CompletionCodes.TryGetValue(code ?? "", out var key)
                        ? data.ResidentContacts.FirstOrDefault(c => c.ResidentKey == key.ResidentKey && c.ContactKey == key.ContactKey)
                        : null;
                if (contact == null)
                    return Results.Text("null", "application/json");
                if (data.FindUserByEmail(contact.Email) != null)
                    return Results.NoContent();
                return Results.Json(new { contact.FirstName, contact.LastName, contact.Email, contact.ResidentKey, contact.ContactKey });
            });

            app.MapGet("/idp/contact/{residentKey:long}/{contactKey:int}/birthdate", (long residentKey, int contactKey) =>
            {
                var contact = data.FindContact(c => c.ResidentKey == residentKey && c.ContactKey == contactKey);
                return contact?.Birthdate == null ? Results.NotFound() : Results.Json(contact.Birthdate);
            });

            app.MapPost("/api/user/registeruserbycontactinfo", (RegistrationRequest r) =>
            {
                var contact = data.FindContact(c => c.ResidentKey == r.ResidentKey && c.ContactKey == r.ContactKey
                    && string.Equals(c.Email, r.Email, StringComparison.OrdinalIgnoreCase));
                if (contact == null || string.IsNullOrEmpty(r.Password))
                    return Results.BadRequest("Unknown contact.");
                lock (data.Lock)
                {
                    if (data.FindUserByEmail(r.Email) != null)
                        return Results.Conflict("Already registered.");
                    var id = data.Users.Max(u => u.Id) + 1;
                    data.Users.Add(new UserRecord { Id = id, FirstName = contact.FirstName, LastName = contact.LastName, Email = contact.Email,
                        Password = r.Password, StreetAndUnitNumber = contact.StreetAndUnitNumber, City = contact.City, State = contact.State });
                    data.Memberships.Add(new MembershipRecord { UserId = id, CommunityId = contact.CommunityId, ResidentKey = contact.ResidentKey, ResidentContactKey = contact.ContactKey });
                }
                return Results.Ok();
            });

            app.MapPost("/idp/password/forgot", (RegistrationRequest r) =>
            {
                var user = data.FindUserByEmail(r.Email);
                if (user == null)
                    return Answer(false, "We could not find an account with this email address.", StatusCodes.Status404NotFound);
                var code = NewCode();
                lock (data.Lock)
                    data.ResetLinks[code] = user.Email;
                data.Send(user.Email, "Reset your password", "Open this link to set a new password.", "pelranor://resetpassword?code=" + code, null);
                return Answer(true, $"We have sent an email to {user.Email} with a link to reset your password.");
            });

            app.MapGet("/idp/onetimelink", (string code) =>
            {
                lock (data.Lock)
                    return data.ResetLinks.TryGetValue(code ?? "", out var email)
                        ? Answer(true, email)
                        : Answer(false, "This link is not valid or has already been used. Please use Forgot Password again.");
            });

            app.MapPost("/api/user/ChangePasswordFromIdp", (string control, RegistrationRequest r) =>
            {
                var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(r.Email + "." + r.NewPassword + "." + ControlSecret))).ToLowerInvariant();
                var user = data.FindUserByEmail(r.Email);
                lock (data.Lock)
                {
                    // The change needs an unused reset link for this e-mail; it uses up all of them.
                    var links = data.ResetLinks.Where(l => string.Equals(l.Value, r.Email, StringComparison.OrdinalIgnoreCase)).Select(l => l.Key).ToList();
                    if (hash != control || user == null || links.Count == 0 || string.IsNullOrEmpty(r.NewPassword))
                        return Results.StatusCode(StatusCodes.Status403Forbidden);
                    user.Password = r.NewPassword;
                    links.ForEach(l => data.ResetLinks.Remove(l));
                }
                return Results.Ok();
            });

            app.MapPost("/idp/apple/login", (RegistrationRequest r) =>
            {
                UserRecord user;
                lock (data.Lock)
                {
                    var userId = data.AppleSignIns.FirstOrDefault(a => a.Token == r.Token)?.UserId;
                    user = data.Users.FirstOrDefault(u => u.Id == userId);
                }
                if (user == null)
                    return Results.Text("Unknown Apple ID.", statusCode: StatusCodes.Status401Unauthorized);
                return Results.Json(new { user.Id, user.FirstName, user.LastName, user.Email, Token = data.IssueToken(user.Id),
                    user.StreetAndUnitNumber, user.City, user.State });
            });
        }

        internal static string NewCode() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    }

    public partial class ServerData
    {
        public List<ResidentContactRecord> ResidentContacts { get; set; } = new List<ResidentContactRecord>();
        public List<AppleSignInRecord> AppleSignIns { get; set; } = new List<AppleSignInRecord>();

        /// <summary>What the identity server has mailed or texted, oldest first.</summary>
        public List<OutboxMessage> Outbox { get; } = new List<OutboxMessage>();

        internal readonly Dictionary<string, (long ResidentKey, int ContactKey)> CompletionCodes = new();
        /// <summary>Unused password reset links: code -> e-mail.</summary>
        internal readonly Dictionary<string, string> ResetLinks = new();
        internal readonly Dictionary<(long, int), string> SmsCodes = new();

        /// <summary>The last message sent to this address or phone, or null.</summary>
        public OutboxMessage LastMessageTo(string to)
        {
            lock (Lock)
                return Outbox.LastOrDefault(m => string.Equals(m.To, to, StringComparison.OrdinalIgnoreCase));
        }

        public ResidentContactRecord FindContact(Func<ResidentContactRecord, bool> match)
        {
            lock (Lock)
                return ResidentContacts.FirstOrDefault(match);
        }

        internal void Send(string to, string subject, string text, string link, string code)
        {
            var message = new OutboxMessage { To = to, Subject = subject, Text = text, Link = link, Code = code };
            lock (Lock)
                Outbox.Add(message);
            Console.WriteLine($"[outbox] to {to}: {subject}. {text} {link}");
        }

        internal void MailCompletionLink(ResidentContactRecord contact)
        {
            var code = IdentityApi.NewCode();
            lock (Lock)
                CompletionCodes[code] = (contact.ResidentKey, contact.ContactKey);
            Send(contact.Email, "Complete your registration", $"Hello {contact.FirstName}, open this link to complete your registration.",
                "pelranor://register?code=" + code, null);
        }

        internal bool CheckSmsCode(long residentKey, int contactKey, string code)
        {
            lock (Lock)
                return !string.IsNullOrEmpty(code) && SmsCodes.TryGetValue((residentKey, contactKey), out var sent) && sent == code;
        }
    }

    /// <summary>A contact on a resident's account in the association's records (who may register).</summary>
    public class ResidentContactRecord
    {
        public long ResidentKey { get; set; }
        public int ContactKey { get; set; }
        public long CommunityId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Birthdate { get; set; }
        public string StreetAndUnitNumber { get; set; }
        public string City { get; set; }
        public string State { get; set; }
    }

    public class AppleSignInRecord
    {
        public string Token { get; set; }
        public long UserId { get; set; }
    }

    public class OutboxMessage
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Link { get; set; }
        public string Code { get; set; }
    }
}
