using Microsoft.Maui.Graphics;
using Newtonsoft.Json;

namespace PelraNor.Models
{
    /// <summary>
    /// A board task as the server keeps it. AssignedTo holds user ids; UsersAssignedTo is their
    /// names, filled in by the list.
    /// </summary>
    public class LocalTask
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public List<int> AssignedTo { get; set; }
        public string UsersAssignedTo { get; set; }
        public string RequestedBy { get; set; }
        public string TaskDescription { get; set; }
        public string Note { get; set; }
        public string Priority { get; set; }
        public string TaskStatus { get; set; }
        public DateTime? CompletionDate { get; set; }
        public string Recurrence { get; set; }
        public int? CommunityBoardTaskType { get; set; }
        public int? CommunityCommittee { get; set; }
        public List<Attachment> Attachments { get; set; }
        [JsonIgnore]
        public Color BackgroundColor { get; set; }
    }

    public class TasksListBlock
    {
        public List<LocalTask> TaskList { get; set; } = new List<LocalTask>();
        public string NextBlockUrl { get; set; }
    }

    /// <summary>
    /// A user, committee or task type: an id with its title. IsSelected is the user's pick.
    /// </summary>
    public class TaxonomyItem : ViewModels.BindabbleBase
    {
        private bool _isSelected;

        public int Id { get; set; }
        public string Title { get; set; }
        [JsonIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
