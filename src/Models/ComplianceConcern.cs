/*
 * Carries a compliance concern report: the reporter's community, user and contact details, the
 * address the concern is about, a description and optional attachments.
 */
namespace PelraNor.Models
{
    public class ComplianceConcern
    {
        public Community Community { get; set; }
        public string UserId { get; set; }
        public string DaytimePhone { get; set; }
        public string EmailAddress { get; set; }
        /// <summary>
        /// The four address parts default to empty strings, so they are not null unless set to
        /// null.
        /// </summary>
        public string NonComplianceAddress { get; set; } = "";
        public string NonComplianceCity { get; set; } = "";
        public string NonComplianceState { get; set; } = "";
        public string NonComplianceZip { get; set; } = "";
        public string Description { get; set; }
        public List<Attachment>? Attachments { get; set; }
    }
}
