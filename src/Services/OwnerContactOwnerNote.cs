/*
 * Holds one owner note as plain string fields and turns it into XML with an OwnerNote root element
 * through XmlSerializer. Serialize writes through an XmlWriter into a string buffer. Any failure
 * is wrapped in a general exception that keeps the original as its inner exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PelraNor.Services;

[XmlRoot(ElementName = "OwnerNote")]
public class OwnerContactOwnerNote
{
    /// <summary>
    /// Every field is a nullable string. XmlSerializer writes no element for a property that is
    /// null.
    /// </summary>
    public string? OwnerNoteID { get; set; }
    public string? ReferenceID { get; set; }
    public string? Category1 { get; set; }
    public string? NoteDate { get; set; }
    public string? CreateDate { get; set; }
    public string? OpenEmployeeID { get; set; }
    public string? Completed { get; set; }
    public string? CloseEmployeeID { get; set; }
    public string? Type { get; set; }
    public string? Memo { get; set; }

    public string Serialize()
    {
        try
        {
            var xmlSerializer = new XmlSerializer(typeof(OwnerContactOwnerNote));
            var textWriter = new StringWriter();

            using (var xmlWriter = XmlWriter.Create(textWriter))
            {
                xmlSerializer.Serialize(xmlWriter, this);
                return textWriter.ToString();
            }
        }
        catch (Exception ex)
        {
            throw new Exception("An error occurred", ex);
        }
    }
}
