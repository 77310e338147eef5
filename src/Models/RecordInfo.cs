using Microsoft.Maui.Graphics;
using Newtonsoft.Json;

namespace PelraNor.Models
{
    /// <summary>
    /// One archived record, read from a Record element of the records service.
    /// </summary>
    public class RecordInfo
    {
        public int DataRecordId { get; set; }
        public string DocumentType { get; set; }
        public DateTime? OriginalDocumentDate { get; set; }
        public string Address { get; set; }
        [JsonIgnore]
        public Color BackgroundColor { get; set; }
    }

    /// <summary>
    /// A searchable field of the records service. DataType is "Text" or "Date"; Values lists a
    /// text field's values, separated by ';'.
    /// </summary>
    public class SearchRecord
    {
        public string PropertyName { get; set; }
        public string DisplayName { get; set; }
        public string DataType { get; set; }
        public string Values { get; set; }
    }
}

namespace AAMME.Models
{
    public enum Status
    {
        Queued,
        Processing,
        Completed,
        Coupon,
        Error
    }

    /// <summary>
    /// The record fields the app can filter on, named as the service names them.
    /// </summary>
    public enum FiledName
    {
        DocumentType,
        OriginalDocumentDate,
        Address
    }
}
