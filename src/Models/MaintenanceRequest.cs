/*
 * A plain data object for one maintenance request: community, user, contact details, location,
 * description and attached files.
 */
namespace PelraNor.Models
{
    public class MaintenanceRequest
    {
        public Community Community { get; set; }
        public string UserId { get; set; }
        public string DaytimePhone { get; set; }
        public string EmailAddress { get; set; }
        public string MaintenanceLocation { get; set; }
        public string Description { get; set; }
        public List<Attachment> Attachments { get; set; }
    }
}
