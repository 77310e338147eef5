/*
 * Describes one association document with its title, type, month and year as text, creation date,
 * name and optional file URL.
 */
namespace PelraNor.Models
{
    public class AssociationDocumentItem
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string DocumentType { get; set; }
        public string Month { get; set; }
        public string Year { get; set; }
        public DateTime? Created { get; set; }
        public string Name { get; set; }
        public string? FileUrl { get; set; }

        /// <summary>
        /// Returns Name, so any control that shows the item as text displays its name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
