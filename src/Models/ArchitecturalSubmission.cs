/*
 * Gathers an architectural submission form: requester, contact details, request type, materials,
 * colors, and flags for a sample and a view fence. Attachments, ColorFiles and PlotPlans are three
 * independent nullable lists.
 */
namespace PelraNor.Models
{
    public class ArchitecturalSubmission
    {
        public Community Community { get; set; }
        public string UserId { get; set; }
        public string? DaytimePhone { get; set; }
        public string? EmailAddress { get; set; }
        public string? RequestType { get; set; }
        public string? MaterialsToBeUsed { get; set; }
        public List<Attachment>? Attachments { get; set; }
        public bool SampleToBeSentIn { get; set; }
        public string? ColorsToBeUsed { get; set; }
        public List<Attachment>? ColorFiles { get; set;}
        public List<Attachment>? PlotPlans { get; set;}
        public bool ViewFence { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public string? AdditionalNotes { get; set; } = "";
    }
}
