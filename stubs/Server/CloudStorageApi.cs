// Stand-in for Dropbox (API v2) and Google Drive (v3), which cannot be had here: only the list and
// download calls the app makes, under /dropbox/ and /googleapis/, for the bearer token that the
// phone's sign-in stand-in returns.
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace PelraNor.Server
{
    public partial class ServerData
    {
        public CloudStorageRecord CloudStorage { get; set; } = new CloudStorageRecord();
    }

    public class CloudStorageRecord
    {
        /// <summary>The token the drives accept (the phone's web authenticator returns it).</summary>
        public string AccessToken { get; set; }
        public List<DropboxEntryRecord> Dropbox { get; set; } = new List<DropboxEntryRecord>();
        public List<DriveFileRecord> GoogleDrive { get; set; } = new List<DriveFileRecord>();
    }

    /// <summary>A Dropbox file or folder; Path "/a/b.pdf" as displayed, matched without case.</summary>
    public class DropboxEntryRecord
    {
        public string Path { get; set; }
        public bool IsFolder { get; set; }
        public string Content { get; set; }

        public string Parent => Path[..Path.LastIndexOf('/')];
    }

    /// <summary>A Google Drive file or folder; Parent is a folder's Id or "root".</summary>
    public class DriveFileRecord
    {
        public string Id { get; set; }
        public string Parent { get; set; }
        public string Name { get; set; }
        public bool IsFolder { get; set; }
        public string Content { get; set; }
    }

    public static class CloudStorageApi
    {
        /// <summary>Entries in one list_folder answer; has_more and a cursor give the rest.</summary>
        public const int DropboxPageSize = 100;

        public class ListFolderRequest
        {
            public string Path { get; set; }
            public string Cursor { get; set; }
        }

        public static void MapCloudStorageApi(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            bool Signed(HttpRequest request) =>
                request.Headers.Authorization.ToString() == "Bearer " + data.CloudStorage.AccessToken;

            IResult DropboxError(string summary) =>
                Results.Json(new { error_summary = summary }, statusCode: StatusCodes.Status409Conflict);

            // The cursor is the folder's lower-case path and the offset of the next entry.
            IResult ListFolder(string path, int from)
            {
                lock (data.Lock)
                {
                    var entries = data.CloudStorage.Dropbox;
                    if (path != "" && !entries.Any(e => e.IsFolder && string.Equals(e.Path, path, StringComparison.OrdinalIgnoreCase)))
                        return DropboxError("path/not_found/");
                    var children = entries.Where(e => string.Equals(e.Parent, path, StringComparison.OrdinalIgnoreCase)).ToList();
                    var hasMore = from + DropboxPageSize < children.Count;
                    // Entries carry only the tag, name, both paths and id; real Dropbox file
                    // entries also carry fields such as size, rev and client_modified.
                    return Results.Json(new
                    {
                        entries = children.Skip(from).Take(DropboxPageSize).Select(e => new Dictionary<string, object>
                        {
                            [".tag"] = e.IsFolder ? "folder" : "file",
                            ["name"] = e.Path[(e.Path.LastIndexOf('/') + 1)..],
                            ["path_lower"] = e.Path.ToLowerInvariant(),
                            ["path_display"] = e.Path,
                            ["id"] = "id:" + e.Path.ToLowerInvariant()
                        }),
                        cursor = (from + DropboxPageSize) + ":" + path.ToLowerInvariant(),
                        has_more = hasMore
                    });
                }
            }

            app.MapPost("/dropbox/2/files/list_folder", (ListFolderRequest body, HttpRequest request) =>
                !Signed(request) ? Results.Unauthorized() : ListFolder(body?.Path ?? "", 0));

            app.MapPost("/dropbox/2/files/list_folder/continue", (ListFolderRequest body, HttpRequest request) =>
            {
                if (!Signed(request))
                    return Results.Unauthorized();
                var cursor = body?.Cursor ?? "";
                var colon = cursor.IndexOf(':');
                if (colon < 0 || !int.TryParse(cursor[..colon], out var from))
                    return DropboxError("reset/");
                return ListFolder(cursor[(colon + 1)..], from);
            });

            app.MapPost("/dropbox/2/files/download", (HttpRequest request) =>
            {
                if (!Signed(request))
                    return Results.Unauthorized();
                string path;
                try
                {
                    path = JsonDocument.Parse(request.Headers["Dropbox-API-Arg"].ToString()).RootElement.GetProperty("path").GetString();
                }
                catch (Exception)
                {
                    return Results.BadRequest("Dropbox-API-Arg must hold the path.");
                }
                DropboxEntryRecord file;
                lock (data.Lock)
                    file = data.CloudStorage.Dropbox.FirstOrDefault(e => !e.IsFolder && string.Equals(e.Path, path, StringComparison.OrdinalIgnoreCase));
                if (file == null)
                    return DropboxError("path/not_found/");
                // Only the bytes are sent; real Dropbox also returns the file's metadata as JSON
                // in the Dropbox-API-Result response header.
                return Results.File(Encoding.UTF8.GetBytes(file.Content ?? ""), "application/octet-stream");
            });

            // q is "'<folder id>' in parents", the only query the app sends.
            app.MapGet("/googleapis/drive/v3/files", (string q, HttpRequest request) =>
            {
                if (!Signed(request))
                    return Results.Unauthorized();
                // Only a single "in parents" query is understood, and all matches come in one
                // answer with no nextPageToken; real Drive takes its whole query language and
                // pages its results.
                var match = Regex.Match(q ?? "", @"^'([^']*)' in parents$");
                if (!match.Success)
                    return Results.BadRequest("Unsupported query.");
                lock (data.Lock)
                    return Results.Json(new
                    {
                        files = data.CloudStorage.GoogleDrive.Where(f => f.Parent == match.Groups[1].Value).Select(f => new
                        {
                            id = f.Id,
                            name = f.Name,
                            mimeType = f.IsFolder ? "application/vnd.google-apps.folder" : "application/octet-stream"
                        }).ToList()
                    });
            });

            app.MapGet("/googleapis/drive/v3/files/{id}", (string id, string alt, HttpRequest request) =>
            {
                if (!Signed(request))
                    return Results.Unauthorized();
                DriveFileRecord file;
                lock (data.Lock)
                    file = data.CloudStorage.GoogleDrive.FirstOrDefault(f => f.Id == id && !f.IsFolder);
                // Without alt=media, real Drive returns the file's metadata as JSON; here that
                // gives 404.
                if (file == null || alt != "media")
                    return Results.NotFound();
                return Results.File(Encoding.UTF8.GetBytes(file.Content ?? ""), "application/octet-stream");
            });
        }
    }
}
