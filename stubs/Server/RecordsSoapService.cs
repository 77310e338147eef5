// Stand-in for the records archive service (ExpressoAPIService, SOAP 1.2; the real one cannot be
// had): the operations SelridorDirectService calls, and the preview PDFs it links to.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PelraNor.Server
{
    public static class RecordsSoapService
    {
        const string Path = "/APIService/ExpressoAPIService.asmx";
        static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        static readonly XNamespace Ns = "http://records-service.example/";
        static readonly Regex Condition = new(@"(\w+)\s*(>=|<=|=)\s*'((?:[^']|'')*)'");

        public static void MapRecordsSoapService(this WebApplication app)
        {
            var data = app.Services.GetRequiredService<ServerData>();

            app.MapPost(Path, async (HttpRequest request) =>
            {
                var body = XDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync())
                    .Root.Element(Soap + "Body").Elements().First();
                string Arg(string name) => body.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
                int.TryParse(Arg("DataRecordId"), out var id);
                var op = body.Name.LocalName;
                var fileUrl = $"{request.Scheme}://{request.Host}/APIService/files/";

                string result;
                lock (data.Lock)
                {
                    var settings = data.RecordsService;
                    var client = int.TryParse(Arg("ClientID"), out var c) ? c : -1;
                    if (Arg("APIUserName") != settings.ApiUserName || Arg("APIAccessCode") != settings.ApiAccessCode || client != settings.ClientId)
                        result = op == "validateUser" ? "Denied" : "<Error>Denied</Error>";
                    else
                        result = op switch
                        {
                            "validateUser" => "Authorized",
                            "getAPISearchFields" => SearchFields(data, client),
                            "getDataRecordsSearch" => Search(data, client, Arg("whereStr")),
                            "getRecordFilePath" => FilePath(data, client, id, fileUrl),
                            "getRecordPreview" => Preview(data, client, id, false),
                            "getRecordRegeneratePreview" => Preview(data, client, id, true),
                            "getRecordPreviewStatus" => PreviewStatus(data, client, id),
                            _ => null
                        };
                }
                if (result == null)
                    return Results.BadRequest();
                var reply = new XDocument(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", new XElement(Ns + (op + "Response"), new XElement(Ns + (op + "Result"), result)))));
                return Results.Text(reply.ToString(SaveOptions.DisableFormatting), "application/soap+xml; charset=utf-8");
            });

            app.MapGet("/APIService/files/{id:int}.pdf", (int id) =>
            {
                lock (data.Lock)
                {
                    var record = data.ArchiveRecords.FirstOrDefault(r => r.DataRecordId == id);
                    if (record?.Preview != "COMPLETED")
                        return Results.NotFound();
                    var pdf = $"%PDF-1.4\n% Record {id}: {record.DocumentType}, {record.Address}, {record.OriginalDocumentDate}\n%%EOF\n";
                    return Results.Bytes(Encoding.ASCII.GetBytes(pdf), "application/pdf");
                }
            });
        }

        static string Records(IEnumerable<XElement> records) => new XElement("Records", records).ToString(SaveOptions.DisableFormatting);

        /// <summary>The searchable fields; a text field lists the values its records hold.</summary>
        static string SearchFields(ServerData data, int client) => Records(data.ArchiveSearchFields.Select(f => new XElement("Record",
            new XElement("PropertyName", f.PropertyName), new XElement("DisplayName", f.DisplayName), new XElement("DataType", f.DataType),
            new XElement("Values", f.DataType == "Text" ? string.Join(";", data.ArchiveRecords.Where(r => r.ClientId == client)
                .Select(r => Field(r, f.PropertyName)).Where(v => v != null).Distinct().Order()) : ""))));

        static string Field(ArchiveRecord r, string name) => name switch
        {
            "DocumentType" => r.DocumentType,
            "Address" => r.Address,
            "OriginalDocumentDate" => r.OriginalDocumentDate,
            _ => null
        };

        /// <summary>
        /// whereStr: conditions joined by AND, each Field='value' (a text field equal, ignoring
        /// case; Keyword: in the type or address), or OriginalDocumentDate&gt;= / &lt;= 'yyyy-MM-dd'.
        /// </summary>
        static string Search(ServerData data, int client, string whereStr)
        {
            var records = data.ArchiveRecords.Where(r => r.ClientId == client);
            foreach (Match m in Condition.Matches(whereStr ?? ""))
            {
                var (name, op, value) = (m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value.Replace("''", "'"));
                if (name == "Keyword" && op == "=")
                    records = records.Where(r => (r.DocumentType + " " + r.Address).Contains(value, StringComparison.OrdinalIgnoreCase));
                else if (name == "OriginalDocumentDate" && op != "=" && DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                    records = records.Where(r => op == ">=" ? string.CompareOrdinal(r.OriginalDocumentDate, value) >= 0 : string.CompareOrdinal(r.OriginalDocumentDate, value) <= 0);
                else if (op == "=" && (name == "DocumentType" || name == "Address"))
                    records = records.Where(r => string.Equals(Field(r, name), value, StringComparison.OrdinalIgnoreCase));
                else
                    return "<Error>Unknown condition</Error>";
            }
            return Records(records.OrderBy(r => r.DataRecordId).Select(r => new XElement("Record",
                new XElement("DataRecordId", r.DataRecordId), new XElement("DocumentType", r.DocumentType),
                new XElement("OriginalDocumentDate", r.OriginalDocumentDate), new XElement("Address", r.Address))));
        }

        static string Status(string status) => new XElement("Preview", new XElement("Status", status)).ToString(SaveOptions.DisableFormatting);

        /// <summary>The PDF's address once its preview is built and its file sound, else empty.</summary>
        static string FilePath(ServerData data, int client, int id, string fileUrl)
        {
            var record = data.ArchiveRecords.FirstOrDefault(r => r.DataRecordId == id && r.ClientId == client);
            var ready = record?.Preview == "COMPLETED" || record?.Preview == "BROKEN";
            return new XElement("File", new XElement("FilePath", ready ? fileUrl + id + ".pdf" : "")).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// A request queues the preview unless it is built (regenerating queues it anyway); coupon
        /// records are refused with COUP12.
        /// </summary>
        static string Preview(ServerData data, int client, int id, bool regenerate)
        {
            var record = data.ArchiveRecords.FirstOrDefault(r => r.DataRecordId == id && r.ClientId == client);
            if (record == null)
                return Status("ERROR");
            if (record.Coupon)
                return Status("COUP12");
            if (regenerate || record.Preview != "COMPLETED")
                record.Preview = "QUEUED";
            return Status(record.Preview);
        }

        /// <summary>Each poll moves a queued preview on: QUEUED, PROCESSING, COMPLETED.</summary>
        static string PreviewStatus(ServerData data, int client, int id)
        {
            var record = data.ArchiveRecords.FirstOrDefault(r => r.DataRecordId == id && r.ClientId == client);
            if (record == null || record.Preview is null or "BROKEN")
                return Status("ERROR");
            record.Preview = record.Preview switch { "QUEUED" => "PROCESSING", "PROCESSING" => "COMPLETED", var s => s };
            return Status(record.Preview);
        }
    }

    public partial class ServerData
    {
        public RecordsServiceSettings RecordsService { get; set; } = new RecordsServiceSettings();
        public List<ArchiveSearchField> ArchiveSearchFields { get; set; } = new List<ArchiveSearchField>();
        public List<ArchiveRecord> ArchiveRecords { get; set; } = new List<ArchiveRecord>();
    }

    /// <summary>The credentials the app's settings hold (Constants.ApiUserName, ApiAccessCode, ClientId).</summary>
    public class RecordsServiceSettings
    {
        public string ApiUserName { get; set; }
        public string ApiAccessCode { get; set; }
        public int ClientId { get; set; }
    }

    public class ArchiveSearchField
    {
        public string PropertyName { get; set; }
        public string DisplayName { get; set; }
        /// <summary>Text or Date.</summary>
        public string DataType { get; set; }
    }

    public class ArchiveRecord
    {
        public int DataRecordId { get; set; }
        public int ClientId { get; set; }
        public string DocumentType { get; set; }
        /// <summary>yyyy-MM-dd.</summary>
        public string OriginalDocumentDate { get; set; }
        public string Address { get; set; }
        /// <summary>A coupon record is never previewed.</summary>
        public bool Coupon { get; set; }
        /// <summary>null (none asked for), QUEUED, PROCESSING, COMPLETED, or BROKEN (a file that fails until regenerated).</summary>
        public string Preview { get; set; }
    }
}
