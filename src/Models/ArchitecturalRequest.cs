/*
 * Describes one architectural request with its dates, requester, location, status and notes, and
 * derives two display flags from them.
 */
namespace PelraNor.Models
{
    public class ArchitecturalRequest
    {
        public long RequestNo { get; set; }
        public DateTime? RequestDate { get; set; }
        public string RequestedBy { get; set; }
        public string Location { get; set; }
        public DateTime? ApprovedDate { get; set; }
        public string? Description { get; set; }
        public string? Status { get; set; }
        public bool IsVisible { get; set; }
        public string? StatusNotes { get; set; }
        /// <summary>
        /// Starts as an empty list, so HasAttachments can count without a null check.
        /// </summary>
        public List<ArchitecturalNote> Notes { get; set; } = new List<ArchitecturalNote>();
        public bool HasAttachments => Notes.Count > 0;
        /// <summary>
        /// True only when the status notes are non-empty and are not "N/A" after trimming and
        /// uppercasing, so " n/a " counts as no conditions.
        /// </summary>
        public bool HasConditionals => !string.IsNullOrEmpty(StatusNotes) && StatusNotes.Trim().ToUpperInvariant() != "N/A";
    }
}
