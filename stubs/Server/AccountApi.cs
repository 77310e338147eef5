// Stand-in for the association's servers (the real ones cannot be had): the signed-in user's
// account calls behind RestManager (password change, account removal, notifications, feedback).
namespace PelraNor.Server
{
    public static class AccountApi
    {
        public class PasswordChange
        {
            public string CurrentPassword { get; set; }
            public string NewPassword { get; set; }
        }

        public class FeedbackRequest
        {
            public string MessageText { get; set; }
            public CommunityRecord Community { get; set; }
            public string replyTo { get; set; }
        }

        public static void MapAccountApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();
            var notSignedIn = Results.Text("Not signed in.", statusCode: StatusCodes.Status401Unauthorized);

            app.MapPost("/api/user/changepassword", (PasswordChange change, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                lock (data.Lock)
                {
                    var user = data.Users.FirstOrDefault(u => u.Id == userId);
                    if (user == null)
                        return notSignedIn;
                    if (user.Password != change.CurrentPassword)
                        return Results.Text("The current password is incorrect.", statusCode: StatusCodes.Status400BadRequest);
                    if (string.IsNullOrEmpty(change.NewPassword))
                        return Results.Text("The new password is empty.", statusCode: StatusCodes.Status400BadRequest);
                    user.Password = change.NewPassword;
                }
                return Results.Ok();
            });

            app.MapDelete("/api/user/{id:long}", (long id, HttpRequest request) =>
            {
                if (data.SignedInUserId(request) != id)
                    return notSignedIn;
                lock (data.Lock)
                {
                    data.Users.RemoveAll(u => u.Id == id);
                    data.Memberships.RemoveAll(m => m.UserId == id);
                    data.AppleSignIns.RemoveAll(a => a.UserId == id);
                }
                return Results.Ok();
            });

            app.MapGet("/api/community/{id:long}/notifications", (long id, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                if (userId == null || !data.IsMember(userId.Value, id))
                    return notSignedIn;
                lock (data.Lock)
                    return Results.Json(data.Notifications.Where(n => n.CommunityId == id).Select(n => new { n.Id, n.Text, n.Date }).ToList());
            });

            app.MapDelete("/api/notifications/{id:long}", (long id, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                lock (data.Lock)
                {
                    var notification = data.Notifications.FirstOrDefault(n => n.Id == id);
                    if (notification == null)
                        return Results.NotFound();
                    if (userId == null || !data.Memberships.Any(m => m.UserId == userId && m.CommunityId == notification.CommunityId))
                        return notSignedIn;
                    data.Notifications.Remove(notification);
                }
                return Results.Ok();
            });

            app.MapPost("/api/feedback", (FeedbackRequest feedback, HttpRequest request) =>
            {
                var userId = data.SignedInUserId(request);
                if (userId == null)
                    return notSignedIn;
                lock (data.Lock)
                    data.Feedback.Add(new FeedbackRecord { UserId = userId.Value, CommunityId = feedback.Community?.Id ?? 0,
                        ReplyTo = feedback.replyTo, MessageText = feedback.MessageText });
                Console.WriteLine($"[feedback] from {feedback.replyTo}: {feedback.MessageText}");
                return Results.Ok();
            });
        }
    }

    public partial class ServerData
    {
        public List<NotificationRecord> Notifications { get; set; } = new List<NotificationRecord>();
        /// <summary>The feedback messages received, oldest first.</summary>
        public List<FeedbackRecord> Feedback { get; } = new List<FeedbackRecord>();
    }

    public class NotificationRecord
    {
        public long Id { get; set; }
        public long CommunityId { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }
    }

    public class FeedbackRecord
    {
        public long UserId { get; set; }
        public long CommunityId { get; set; }
        public string ReplyTo { get; set; }
        public string MessageText { get; set; }
    }
}
