/*
 * Holds one board task's title, optional start and due dates, and its assignee, priority and
 * status as strings, plus an integer height.
 */
using PelraNor.Enums;
using Newtonsoft.Json;

namespace PelraNor.Models
{
    public class BoardTask
    {
        public string? Title { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? DueDate { get; set; }
        public string? AssignedTo { get; set; }
        public string? Priority { get; set; }
        public string? TaskStatus { get; set; }
        public int Height { get; set; }
    }
}
