/*
 * Carries an appeal as one object: the reason, phone, email, community, user, attached files and
 * the amount being appealed.
 */
namespace PelraNor.Models
{
    public class Appeal
    {
        public string ReasonForAppeal { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
        public Community Community { get; set; }
        public string UserId { get; set; }
        public List<Attachment> Attachments { get; set; }
        public double AppealAmount { get; set; }
        /// <summary>
        /// Defaults to an empty string, so it is not null unless set to null.
        /// </summary>
        public string ComplianceIssue { get; set; } = "";
    }
}
