/*
 * A list of LocalTask items that also carries group fields: title, dates, assignee ids, priority
 * and a TaskStatuses value.
 */
using PelraNor.Enums;
using PelraNor.Resources;
using Microsoft.Maui.Controls;

namespace PelraNor.Models
{
    public class BoardTasksList: List<LocalTask>
    {
        public ImageSource? Image { get; set; }
        public string? Title { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public List<int> AssignedTo { get; set; }
        public string? Priority { get; set; }
        public TaskStatuses? TaskStatus { get; set; }
        /// <summary>
        /// Returns this same instance, so changes made through it alter the group itself.
        /// </summary>
        public List<LocalTask> BoardTask => this;

    }
}
