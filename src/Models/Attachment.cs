/*
 * Holds a named file's bytes with a string Guid that defaults to empty.
 */
namespace PelraNor.Models
{
    public class Attachment
    {
        public string? Name { get; set; }
        public byte[]? Data { get; set; }
        public string Guid { get; set; } = "";
    }
}
