/*
 * Carries an entry access request: community, user, contact details, description, the selected
 * access item, and optional start and due dates.
 */
namespace PelraNor.Models
{
    public class EntryAccessRequest
    {
        public Community Community { get; set; }
        public string UserId { get; set; }
        public string? DaytimePhone { get; set; }
        public string? EmailAddress { get; set; }
        public string? Description { get; set; }
        public string? SelectedEntryAccessitem { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
    }
}
