namespace PelraNor.Models
{
    /// <summary>
    /// One invoice of the resident's account; InvoicesGroup holds them grouped by Status.
    /// </summary>
    public class Record
    {
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public string Description { get; set; }
        public double Amount { get; set; }
        public string Status { get; set; }
    }
}
