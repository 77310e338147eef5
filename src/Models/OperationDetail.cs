namespace PelraNor.Models
{
    /// <summary>
    /// One account row of an operating, reserve or year-to-date net detail list.
    /// </summary>
    public class OperationDetail
    {
        public string Account { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public decimal? Balance { get; set; }
        public Color BackgroundColor { get; set; }
    }
}
