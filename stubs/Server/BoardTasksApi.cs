// Stand-in for the association's servers (the real ones cannot be had): the board task lists
// (SharePoint behind RestManager), kept per community.
using Microsoft.AspNetCore.WebUtilities;

namespace PelraNor.Server
{
    public static class BoardTasksApi
    {
        public const int PageSize = 100;
        const string AllStatuses = "All";

        public class ListRequest
        {
            public string Item1 { get; set; }
            public string Item2 { get; set; }
            public string Item3 { get; set; }
            public string Item4 { get; set; }
            public string Item5 { get; set; }
        }

        public class SaveRequest
        {
            public string Item1 { get; set; }
            public string Item2 { get; set; }
            public BoardTaskRecord Item3 { get; set; }
        }

        public static void MapBoardTasksApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            app.MapPost("/api/sharepoint/tasks/statuses", (ListRequest r, HttpRequest request) =>
            {
                if (!data.IsBoardMember(request, r.Item1))
                    return Forbidden();
                lock (data.Lock)
                    return Results.Json(data.TasksOf(r.Item1, r.Item3).Select(t => t.TaskStatus).Distinct().ToList());
            });

            app.MapPost("/api/sharepoint/tasks", (ListRequest r, HttpRequest request) =>
                data.IsBoardMember(request, r.Item1) ? Page(data, r.Item1, r.Item3, r.Item4, r.Item5, 0) : Forbidden());

            // The block token is the query of the next page: list, status, name and skip.
            app.MapPost("/api/sharepoint/tasks/block", (ListRequest r, HttpRequest request) =>
            {
                if (!data.IsBoardMember(request, r.Item1))
                    return Forbidden();
                var q = QueryHelpers.ParseQuery(r.Item3 ?? "");
                return int.TryParse(q["skip"], out var skip)
                    ? Page(data, r.Item1, q["list"], q["status"], q["name"], skip)
                    : Results.BadRequest();
            });

            app.MapGet("/api/sharepoint/users", (string office, HttpRequest request) =>
            {
                if (data.SignedInUserId(request) == null)
                    return Forbidden();
                lock (data.Lock)
                    return Results.Json(data.SharePointUsers.Where(u => u.Office == office).Select(u => new { u.Id, u.Title }).ToList());
            });

            app.MapGet("/api/sharepoint/terms", (HttpRequest request) =>
            {
                if (data.SignedInUserId(request) == null)
                    return Forbidden();
                lock (data.Lock)
                    return Results.Json(new { Committees = data.TaskCommittees, TaskTypes = data.TaskTypes });
            });

            // Id 0 adds the task to the community's board list; another id updates that task.
            app.MapPost("/api/sharepoint/tasks/save", (SaveRequest r, HttpRequest request) =>
            {
                var task = r.Item3;
                if (!data.IsBoardMember(request, r.Item1))
                    return Forbidden();
                if (string.IsNullOrWhiteSpace(task?.Title))
                    return Results.BadRequest("A task needs a title.");
                lock (data.Lock)
                {
                    var old = data.BoardTasks.FirstOrDefault(t => t.Id == task.Id && t.CommunityId == r.Item1);
                    if (task.Id != 0 && old == null)
                        return Results.NotFound();
                    var attachments = old?.Attachments ?? new List<TaskAttachment>();
                    foreach (var a in task.Attachments ?? new List<TaskAttachment>())
                        if (a.Data != null)
                            attachments.Add(new TaskAttachment { Name = a.Name, Data = a.Data, Guid = Guid.NewGuid().ToString("N") });
                    task.Attachments = attachments;
                    task.CommunityId = r.Item1;
                    task.List = old?.List ?? "Board Tasks";
                    if (old == null)
                        task.Id = data.BoardTasks.Select(t => t.Id).DefaultIfEmpty(0).Max() + 1;
                    else
                        data.BoardTasks.Remove(old);
                    data.BoardTasks.Add(task);
                    return Results.Json(View(task));
                }
            });

            app.MapGet("/api/sharepoint/tasks/{id:int}/attachments/{guid}", (int id, string guid, HttpRequest request) =>
            {
                lock (data.Lock)
                {
                    var task = data.BoardTasks.FirstOrDefault(t => t.Id == id);
                    if (task == null || !data.IsBoardMember(request, task.CommunityId))
                        return Forbidden();
                    var file = task.Attachments?.FirstOrDefault(a => a.Guid == guid);
                    return file == null ? Results.NotFound() : Results.Bytes(file.Data);
                }
            });
        }

        static IResult Forbidden() => Results.Text("Not a board member of this community.", statusCode: StatusCodes.Status403Forbidden);

        /// <summary>
        /// One page of the list, in id order, with the token of the next page ("" on the last).
        /// </summary>
        static IResult Page(ServerData data, string communityId, string list, string status, string name, int skip)
        {
            lock (data.Lock)
            {
                var tasks = data.TasksOf(communityId, list)
                    .Where(t => status == AllStatuses || t.TaskStatus == status)
                    .Where(t => string.IsNullOrEmpty(name) || t.Title.Contains(name, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(t => t.Id)
                    .ToList();
                var next = skip + PageSize < tasks.Count
                    ? QueryString.Create(new Dictionary<string, string> { ["list"] = list, ["status"] = status, ["name"] = name ?? "", ["skip"] = (skip + PageSize).ToString() }).Value
                    : "";
                return Results.Json(new { TaskList = tasks.Skip(skip).Take(PageSize).Select(View).ToList(), NextBlockUrl = next });
            }
        }

        /// <summary>A task as the app reads it: attachments by name and id, without their bytes.</summary>
        static object View(BoardTaskRecord t) => new
        {
            t.Id, t.Title, t.StartDate, t.DueDate, t.AssignedTo, t.RequestedBy, t.TaskDescription, t.Note, t.Priority,
            t.TaskStatus, t.CompletionDate, t.Recurrence, t.CommunityBoardTaskType, t.CommunityCommittee,
            Attachments = t.Attachments?.Select(a => new { a.Name, a.Guid }).ToList()
        };
    }

    public partial class ServerData
    {
        public List<BoardTaskRecord> BoardTasks { get; set; } = new List<BoardTaskRecord>();
        public List<SharePointUserRecord> SharePointUsers { get; set; } = new List<SharePointUserRecord>();
        public List<TermRecord> TaskCommittees { get; set; } = new List<TermRecord>();
        public List<TermRecord> TaskTypes { get; set; } = new List<TermRecord>();

        /// <summary>The tasks of one list of a community (CommunityId as "WC001"). Call under Lock.</summary>
        public IEnumerable<BoardTaskRecord> TasksOf(string communityId, string list) =>
            BoardTasks.Where(t => t.CommunityId == communityId && t.List == list);

        /// <summary>Whether the request's user is a board member of the community (CommunityId as "WC001").</summary>
        public bool IsBoardMember(HttpRequest request, string communityId)
        {
            var userId = SignedInUserId(request);
            lock (Lock)
                return userId != null && Communities.Where(c => c.CommunityId == communityId)
                    .Any(c => Memberships.Any(m => m.UserId == userId && m.CommunityId == c.Id && m.Role == 1));
        }
    }

    public class BoardTaskRecord
    {
        public int Id { get; set; }
        public string CommunityId { get; set; }
        public string List { get; set; }
        public string Title { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public List<int> AssignedTo { get; set; }
        public string RequestedBy { get; set; }
        public string TaskDescription { get; set; }
        public string Note { get; set; }
        public string Priority { get; set; }
        public string TaskStatus { get; set; }
        public DateTime? CompletionDate { get; set; }
        public string Recurrence { get; set; }
        public int? CommunityBoardTaskType { get; set; }
        public int? CommunityCommittee { get; set; }
        public List<TaskAttachment> Attachments { get; set; }
    }

    public class TaskAttachment
    {
        public string Name { get; set; }
        public string Guid { get; set; }
        public byte[] Data { get; set; }
    }

    public class SharePointUserRecord
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Office { get; set; }
    }

    public class TermRecord
    {
        public int Id { get; set; }
        public string Title { get; set; }
    }
}
