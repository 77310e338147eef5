using System.Xml;
using System.Xml.Serialization;

namespace PelraNor.Services;

/// <summary>
/// The owner's contact record: read as JSON, written back as XML like OwnerContactOwnerNote.
/// ReferenceID is the resident key; SendMail is "Yes" or "No" (statements by e-mail).
/// </summary>
[XmlRoot(ElementName = "OwnerContact")]
public class OwnerContact
{
    public string ContactID { get; set; }
    public string ReferenceID { get; set; }
    public string Email { get; set; }
    public string SendMail { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }

    public string Serialize()
    {
        var textWriter = new StringWriter();
        using (var xmlWriter = XmlWriter.Create(textWriter))
            new XmlSerializer(typeof(OwnerContact)).Serialize(xmlWriter, this);
        return textWriter.ToString();
    }
}
