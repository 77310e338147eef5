// Stand-in for the association's servers (the real ones cannot be had): the board members' part of
// the back end behind RestManager (dashboard figures, association documents, board documents).
using System.Text;

namespace PelraNor.Server
{
    public partial class ServerData
    {
        public List<BoardAccountRecord> BoardAccounts { get; set; } = new List<BoardAccountRecord>();
        public List<BoardChargeRecord> BoardCharges { get; set; } = new List<BoardChargeRecord>();
        public List<AssociationDocumentRecord> AssociationDocuments { get; set; } = new List<AssociationDocumentRecord>();
        public List<BoardDocumentRecord> BoardDocuments { get; set; } = new List<BoardDocumentRecord>();

        /// <summary>True when the user is a board member (Role 1) of the community.</summary>
        public bool IsBoardMember(long userId, long communityId)
        {
            lock (Lock)
                return Memberships.Any(m => m.UserId == userId && m.CommunityId == communityId && m.Role == 1);
        }
    }

    /// <summary>A general-ledger account. Kind: Operating, Reserve, Income or Expense (a positive amount spent).</summary>
    public class BoardAccountRecord
    {
        public long CommunityId { get; set; }
        public string Account { get; set; }
        public string Description { get; set; }
        public string Kind { get; set; }
        public decimal Balance { get; set; }
    }

    /// <summary>An open receivable by charge code; prepaids are negative.</summary>
    public class BoardChargeRecord
    {
        public long CommunityId { get; set; }
        public string ChargeCode { get; set; }
        public decimal Balance { get; set; }
    }

    public class AssociationDocumentRecord
    {
        public int Id { get; set; }
        public long CommunityId { get; set; }
        public string Title { get; set; }
        public string DocumentType { get; set; }
        public string Month { get; set; }
        public string Year { get; set; }
        public DateTime? Created { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A file or folder of a community's board library. Path "/a/b.pdf"; the root is "".</summary>
    public class BoardDocumentRecord
    {
        public long CommunityId { get; set; }
        public string Path { get; set; }
        public bool IsFolder { get; set; }
        public DateTime? Modified { get; set; }
        public string ModifiedBy { get; set; }
        public byte[] Data { get; set; }

        public string Folder => Path[..Path.LastIndexOf('/')];
        public string Name => Path[(Path.LastIndexOf('/') + 1)..];
    }

    public static class BoardApi
    {
        public const int PageSize = 100;

        public class UploadRequest
        {
            public string Folder { get; set; }
            public string Name { get; set; }
            public byte[] Data { get; set; }
        }

        /// <summary>The stand-in's content of a file that only has a name: a tiny PDF-like text.</summary>
        static byte[] Content(string name) => Encoding.UTF8.GetBytes("%PDF-1.4\n% " + name + "\n");

        public static void MapBoardApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            // Null when the caller may see the community's board data, else the refusal.
            IResult Refusal(HttpRequest request, long communityId)
            {
                var userId = data.SignedInUserId(request);
                if (userId == null)
                    return Results.Text("Not signed in.", statusCode: StatusCodes.Status401Unauthorized);
                if (!data.IsBoardMember(userId.Value, communityId))
                    return Results.Text("Not a board member of this community.", statusCode: StatusCodes.Status403Forbidden);
                return null;
            }

            List<BoardAccountRecord> Accounts(long id, params string[] kinds) =>
                data.BoardAccounts.Where(a => a.CommunityId == id && kinds.Contains(a.Kind)).OrderBy(a => a.Account).ToList();

            // What was spent counts against the net.
            decimal Signed(BoardAccountRecord a) => a.Kind == "Expense" ? -a.Balance : a.Balance;

            object Row(BoardAccountRecord a) => new { a.Account, a.Description, Category = a.Kind, Balance = Signed(a) };

            app.MapGet("/api/board/{id:long}/figures", (long id, HttpRequest request) =>
            {
                if (Refusal(request, id) is { } refusal)
                    return refusal;
                lock (data.Lock)
                {
                    if (!data.BoardAccounts.Any(a => a.CommunityId == id))
                        return Results.Text("No financial data for this community.", statusCode: StatusCodes.Status404NotFound);
                    return Results.Json(new
                    {
                        Operating = Accounts(id, "Operating").Sum(a => a.Balance),
                        Reserve = Accounts(id, "Reserve").Sum(a => a.Balance),
                        YearToDateNet = Accounts(id, "Income", "Expense").Sum(Signed),
                        OpenARBalance = data.BoardCharges.Where(c => c.CommunityId == id).Sum(c => c.Balance)
                    });
                }
            });

            app.MapGet("/api/board/{id:long}/figures/{kind}", (long id, string kind, HttpRequest request) =>
            {
                if (Refusal(request, id) is { } refusal)
                    return refusal;
                lock (data.Lock)
                    return kind switch
                    {
                        "operating" => Results.Json(Accounts(id, "Operating").Select(Row)),
                        "reserve" => Results.Json(Accounts(id, "Reserve").Select(Row)),
                        "ytd" => Results.Json(Accounts(id, "Income", "Expense").Select(Row)),
                        "openar" => Results.Json(data.BoardCharges.Where(c => c.CommunityId == id).Select(c => new { c.ChargeCode, c.Balance })),
                        _ => Results.NotFound()
                    };
            });

            app.MapGet("/api/board/{id:long}/association-documents", (long id, HttpRequest request) =>
            {
                if (Refusal(request, id) is { } refusal)
                    return refusal;
                lock (data.Lock)
                    return Results.Json(data.AssociationDocuments.Where(d => d.CommunityId == id).Select(d => new
                    {
                        d.Id,
                        d.Title,
                        d.DocumentType,
                        d.Month,
                        d.Year,
                        d.Created,
                        d.Name,
                        FileUrl = "board/association-documents/" + d.Id
                    }).ToList());
            });

            app.MapGet("/api/board/association-documents/{docId:int}", (int docId, HttpRequest request) =>
            {
                AssociationDocumentRecord document;
                lock (data.Lock)
                    document = data.AssociationDocuments.FirstOrDefault(d => d.Id == docId);
                if (document == null)
                    return Results.NotFound();
                if (Refusal(request, document.CommunityId) is { } refusal)
                    return refusal;
                return Results.File(Content(document.Title), "application/pdf", document.Name);
            });

            // One page of a folder's entries whose names contain name: folders first, then by name.
            app.MapGet("/api/board/{id:long}/documents", (long id, string folder, string name, int? skip, HttpRequest request) =>
            {
                if (Refusal(request, id) is { } refusal)
                    return refusal;
                folder ??= "";
                name ??= "";
                var from = skip ?? 0;
                lock (data.Lock)
                {
                    var entries = data.BoardDocuments
                        .Where(d => d.CommunityId == id && d.Folder == folder && d.Name.Contains(name, StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(d => d.IsFolder).ThenBy(d => d.Name, StringComparer.OrdinalIgnoreCase)
                        .ToList();
                    var next = from + PageSize < entries.Count
                        ? $"board/{id}/documents?folder={Uri.EscapeDataString(folder)}&name={Uri.EscapeDataString(name)}&skip={from + PageSize}"
                        : "";
                    return Results.Json(new
                    {
                        Files = entries.Skip(from).Take(PageSize).Select(d => new
                        {
                            FullPath = d.Path,
                            LocalName = d.Name,
                            DocumentType = d.IsFolder ? "Folder" : "File",
                            d.Modified,
                            d.ModifiedBy
                        }),
                        NextBlockUrl = next
                    });
                }
            });

            app.MapGet("/api/board/{id:long}/documents/file", (long id, string path, HttpRequest request) =>
            {
                if (Refusal(request, id) is { } refusal)
                    return refusal;
                BoardDocumentRecord file;
                lock (data.Lock)
                    file = data.BoardDocuments.FirstOrDefault(d => d.CommunityId == id && !d.IsFolder && d.Path == path);
                if (file == null)
                    return Results.NotFound();
                return Results.File(file.Data ?? Content(file.Name), "application/octet-stream", file.Name);
            });

            // Puts the file into the folder, replacing one of the same name.
            app.MapPost("/api/board/{id:long}/documents", (long id, UploadRequest upload, HttpRequest request) =>
            {
                if (Refusal(request, id) is { } refusal)
                    return refusal;
                var folder = upload?.Folder ?? "";
                if (string.IsNullOrWhiteSpace(upload?.Name) || upload.Name.Contains('/') || upload.Data == null)
                    return Results.BadRequest("A file needs a name and content.");
                var userId = data.SignedInUserId(request);
                lock (data.Lock)
                {
                    var user = data.Users.First(u => u.Id == userId);
                    if (folder != "" && !data.BoardDocuments.Any(d => d.CommunityId == id && d.IsFolder && d.Path == folder))
                        return Results.NotFound("No such folder.");
                    var path = folder + "/" + upload.Name;
                    data.BoardDocuments.RemoveAll(d => d.CommunityId == id && d.Path == path);
                    data.BoardDocuments.Add(new BoardDocumentRecord
                    {
                        CommunityId = id,
                        Path = path,
                        Modified = DateTime.Now,
                        ModifiedBy = user.FirstName + " " + user.LastName,
                        Data = upload.Data
                    });
                }
                return Results.Ok();
            });
        }
    }
}
