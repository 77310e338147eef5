namespace PelraNor.Models
{
    /// <summary>One sent compliance concern or maintenance request, as the history lists it.</summary>
    public class ConcernHistoryItem
    {
        public DateTime Created { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public string CreatedFriendly => Created.ToString("MM/dd/yyyy");
        public Color BackgroundColor { get; set; }
    }
}
