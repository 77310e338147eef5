/*
 * Represents one expandable row in a list of architectural requests. Toggling IsExpanded switches
 * the row between the plus and minus icons, and the row carries the request's details and notes.
 */
using PelraNor.Helpers;
using PelraNor.ViewModels;
using Microsoft.Maui.Controls;

namespace PelraNor.Models
{
    public class ArchitecturalRequestsList : BindabbleBase
    {
        /// <summary>
        /// Computed from IsExpanded on each read, so it raises no change event of its own.
        /// </summary>
        public ImageSource Image => IsExpanded ? ImagesCache.MinusForListsImage : ImagesCache.PlusForListsImage;
        public string? Description { get; set; }
        private bool _isExpanded = false;
        public long TrackingNo { get; set; }
        public DateTime? Date { get; set; }
        public string? Status { get; set; }
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                SetProperty(ref _isExpanded, value);
                // Announces Image after storing the flag, so bound views fetch the matching icon.
                OnPropertyChanged(nameof(Image));
            }
        }
        public ArchitecturalRequest? Details { get; set; }
        public List<ArchitecturalNote> Notes { get; set; } = new List<ArchitecturalNote>();
        /// <summary>
        /// Counts notes, not separate attachment objects, and the list starts empty rather than
        /// null.
        /// </summary>
        public bool HasAttachments => Notes.Count > 0;
    }
}
