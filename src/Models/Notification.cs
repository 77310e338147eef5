/*
 * One notification's id, text and date, with a background color set for display.
 */
namespace PelraNor.Models
{
    public class Notification
    {
        public long Id { get; set; }
        public string Text { get; set; }
        public DateTime Date { get; set; }
        public Color BackgroundColor { get; set; }
    }
}
