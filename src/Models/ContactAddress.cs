/*
 * Maps a ContactAddress XML element onto nullable string properties: reference id, two mailing
 * name lines, salutation, two address lines, city, region, country and postal code. The XmlRoot
 * and XmlElement attributes fix the element names XmlSerializer reads and writes, so renaming a
 * property leaves the XML format unchanged. An element missing from the XML leaves its property
 * null.
 */
using System.Xml.Serialization;

namespace PelraNor.Models
{
    [XmlRoot(ElementName = "ContactAddress")]
    public class ContactAddress
    {
        [XmlElement(ElementName = "ReferenceID")]
        public string? ReferenceID { get; set; }

        [XmlElement(ElementName = "MailingName")]
        public string? MailingName { get; set; }

        [XmlElement(ElementName = "MailingName2")]
        public string? MailingName2 { get; set; }

        [XmlElement(ElementName = "MailingSalutation")]
        public string? MailingSalutation { get; set; }

        [XmlElement(ElementName = "MailingAddress1")]
        public string? MailingAddress1 { get; set; }

        [XmlElement(ElementName = "MailingAddress2")]
        public string? MailingAddress2 { get; set; }

        [XmlElement(ElementName = "MailingCity")]
        public string? MailingCity { get; set; }

        [XmlElement(ElementName = "MailingRegion")]
        public string? MailingRegion { get; set; }

        [XmlElement(ElementName = "MailingCountry")]
        public string? MailingCountry { get; set; }

        [XmlElement(ElementName = "MailingPostalCode")]
        public string? MailingPostalCode { get; set; }
    }
}
