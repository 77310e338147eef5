/*
 * Calls a SOAP service through its generated ExpressAPI client on the SOAP 1.2 endpoint, and turns
 * the XML-string results into app models. Every call passes the same four values from Constants.
 * Most methods treat a null response or body, a blank result, or one containing "Error" as failure
 * and return null or Status.Error. The list calls parse each Record element with ConvertNode. The
 * preview calls map the text of the Status element onto the Status enum.
 */
using System.Xml;
using System.Xml.Serialization;
using AAMME.Models;
using PelraNor.Data;
using PelraNor.Models;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using SearchRecord = PelraNor.Models.SearchRecord;
using Newtonsoft.Json;

namespace PelraNor.Services;

public class SelridorDirectService
{
    /// <summary>
    /// One client is created per instance and reused by every call.
    /// </summary>
    private readonly ExpressAPI.ExpressoAPIServiceSoapClient _expressoService;

    public SelridorDirectService()
    {
        _expressoService = new ExpressAPI.ExpressoAPIServiceSoapClient(ExpressAPI.ExpressoAPIServiceSoapClient.EndpointConfiguration.ExpressoAPIServiceSoap12);
    }

    public async Task<bool> IsAuthUser()
    {
        ExpressAPI.validateUserResponse? validateResp = await _expressoService.validateUserAsync(Constants.ApiUserName, Constants.ApiAccessCode, Constants.ClientId, Constants.UserType);
        // True only if the result text contains "Authorized" anywhere. A null response or any
        // other text gives false.
        if (validateResp != null && !string.IsNullOrEmpty(validateResp.Body.validateUserResult))
            return validateResp.Body.validateUserResult.Contains("Authorized");

        return false;
    }
    
    public async Task<IList<SearchRecord>?> GetSearchData()
    {
        ExpressAPI.getAPISearchFieldsResponse? resp = await _expressoService.getAPISearchFieldsAsync(Constants.ApiUserName, Constants.ApiAccessCode, Constants.ClientId, Constants.UserType);
        if (resp != null && resp.Body != null)
        {
            string? findResult = resp.Body.getAPISearchFieldsResult;

            // The "Error" check is case-sensitive and matches anywhere in the text. A match
            // rejects the whole payload.
            if (!string.IsNullOrWhiteSpace(findResult) && !findResult.Contains("Error"))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(findResult);

                // //Record matches Record elements at any depth, not only direct children of the
                // root.
                if (document.SelectNodes("//Record") == null)
                    return null;

                List<SearchRecord> records = new List<SearchRecord>();
                foreach (XmlNode row in document.SelectNodes("//Record")!)
                {
                    // Each node becomes JSON shaped like {"Record":{...}}, so it binds to the
                    // wrapper's Record property.
                    SearchRecordFiledResponse? record = ConvertNode<SearchRecordFiledResponse>(row);
                    FiledName res;
                    // Keeps a record only if its PropertyName parses as a FiledName member name or
                    // as a number. The parsed value itself is thrown away.
                    if (record != null && Enum.TryParse<FiledName>(record.Record.PropertyName, out res))
                        records.Add(record.Record);
                }

                return records;
            }
            else 
                return null;
        }
        
        return null;
    }
    
    public async Task<IList<RecordInfo>?> GetRecords(string searchLine)
    {
        // searchLine is passed unchanged as the search argument.
        ExpressAPI.getDataRecordsSearchResponse? resp = await _expressoService.getDataRecordsSearchAsync(Constants.ApiUserName, Constants.ApiAccessCode, Constants.ClientId, Constants.UserType, searchLine);
        if (resp != null && resp.Body != null)
        {
            string? findResult = resp.Body.getDataRecordsSearchResult;

            if (!string.IsNullOrWhiteSpace(findResult) && !findResult.Contains("Error"))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(findResult);

                if (document.SelectNodes("//Record") == null)
                {
                    return null; 
                }

                List<RecordInfo> records = new List<RecordInfo>();
                foreach (XmlNode row in document.SelectNodes("//Record")!)
                {
                    RecordsResponse? record = ConvertNode<RecordsResponse>(row);
                    // Unlike GetSearchData, every Record is kept without filtering.
                    records.Add(record!.Record);
                }

                return records;
            }
            else 
                return null;
        }

        return null;
    }

    public async Task<string?> GetUrlPdf(int recordId)
    {
        ExpressAPI.getRecordFilePathResponse? resp = await _expressoService.getRecordFilePathAsync(Constants.ApiUserName, Constants.ApiAccessCode, Constants.ClientId, Constants.UserType, recordId);
        if (resp != null && resp.Body != null)
        {
            string? findResult = resp.Body.getRecordFilePathResult;

            if (!string.IsNullOrWhiteSpace(findResult) && !findResult.Contains("Error"))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(findResult);

                var selectDoc = document.SelectNodes("//FilePath");
                // Gives null when there is no FilePath element or its text is empty or whitespace.
                // Only the first FilePath is used.
                if (selectDoc == null || selectDoc.Count == 0 || string.IsNullOrEmpty(selectDoc[0]!.InnerText) || string.IsNullOrWhiteSpace(selectDoc[0].InnerText))
                {
                    return null;
                }

                return selectDoc[0].InnerText;
            }
            else
                return null;
        }

        return null;
    }

    public async Task<Status> GetRecordPreview(int recordId, string email)
    {
        // In this call, email comes before recordId in the argument order.
        ExpressAPI.getRecordPreviewResponse? resp = await _expressoService.getRecordPreviewAsync(Constants.ApiUserName, Constants.ApiAccessCode, Constants.ClientId, Constants.UserType, email, recordId);
        if (resp != null && resp.Body != null)
        {
            string? findResult = resp.Body.getRecordPreviewResult;

            if (!string.IsNullOrWhiteSpace(findResult) && !findResult.Contains("Error"))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(findResult);

                var selectDoc = document.SelectSingleNode("//Status");
                if (selectDoc == null)
                {
                    return Status.Error;
                }

                Status ret = Status.Error;
                // Matching is exact and case-sensitive. "ERROR" and any unknown text both leave
                // ret as Status.Error, and "COUP12" maps to Coupon.
                switch (selectDoc.InnerText)
                {
                    case "QUEUED": ret = Status.Queued;
                        break;
                    case "PROCESSING": ret = Status.Processing;
                        break;
                    case "COMPLETED": ret = Status.Completed;
                        break;
                    case "COUP12": ret = Status.Coupon;
                        break;
                    case "ERROR": ret = Status.Error;
                        break;
                }
                return ret;
            }
            else
                return Status.Error;
        }

        return Status.Error;
    }

    public async Task<Status> GetRecordRegeneratePreview(int recordId, string email)
    {
        // Same flow as GetRecordPreview, except that the regenerate call takes one more argument,
        // always passed as true.
        ExpressAPI.getRecordRegeneratePreviewResponse? resp = await _expressoService.getRecordRegeneratePreviewAsync(Constants.ApiUserName, Constants.ApiAccessCode, Constants.ClientId, Constants.UserType, email, recordId, true);
        if (resp != null && resp.Body != null)
        {
            string? findResult = resp.Body.getRecordRegeneratePreviewResult;

            if (!string.IsNullOrWhiteSpace(findResult) && !findResult.Contains("Error"))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(findResult);

                var selectDoc = document.SelectSingleNode("//Status");
                if (selectDoc == null)
                {
                    return Status.Error;
                }

                Status ret = Status.Error;
                // Same mapping as in GetRecordPreview. A change to the status texts has to be made
                // in all three copies.
                switch (selectDoc.InnerText)
                {
                    case "QUEUED": ret = Status.Queued;
                        break;
                    case "PROCESSING": ret = Status.Processing;
                        break;
                    case "COMPLETED": ret = Status.Completed;
                        break;
                    case "COUP12": ret = Status.Coupon;
                        break;
                    case "ERROR": ret = Status.Error;
                        break;
                }
                return ret;
            }
            else
                return Status.Error;
        }

        return Status.Error;
    }

    public async Task<Status> GetRecordPreviewStatus(int recordId)
    {
        // Reads the current status for a record without sending an email address.
        ExpressAPI.getRecordPreviewStatusResponse? resp = await _expressoService.getRecordPreviewStatusAsync(Constants.ApiUserName, Constants.ApiAccessCode, Constants.ClientId, Constants.UserType, recordId);
        if (resp != null && resp.Body != null)
        {
            string? findResult = resp.Body.getRecordPreviewStatusResult;

            if (!string.IsNullOrWhiteSpace(findResult) && !findResult.Contains("Error"))
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(findResult);

                var selectDoc = document.SelectSingleNode("//Status");
                if (selectDoc == null)
                {
                    return Status.Error;
                }

                Status ret = Status.Error;
                // Same status-text mapping as the two preview methods above.
                switch (selectDoc.InnerText)
                {
                    case "QUEUED": ret = Status.Queued;
                        break;
                    case "PROCESSING": ret = Status.Processing;
                        break;
                    case "COMPLETED": ret = Status.Completed;
                        break;
                    case "COUP12": ret = Status.Coupon;
                        break;
                    case "ERROR": ret = Status.Error;
                        break;
                }
                return ret;
            }
            else
                return Status.Error;
        }

        return Status.Error;
    }

    public static T? ConvertNode<T>(XmlNode node) where T : class
    {
        string? json = JsonConvert.SerializeXmlNode(node);
        return JsonConvert.DeserializeObject<T>(json);
    }

    // Json Classes
    public class SearchRecordFiledResponse
    {
        /// <summary>
        /// Bound from the "Record" key that ConvertNode produces from each Record element.
        /// </summary>
        public SearchRecord Record { get; set; }
    }

    public class RecordsResponse
    {
        public RecordInfo Record { get; set; }
    }
}
