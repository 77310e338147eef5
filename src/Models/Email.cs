/*
 * Holds an email's address, subject, body and reply-to as public fields, not properties.
 */
namespace PelraNor.Models
{
    public class Email
    {
        public string Address;
        public string Subject;
        public string Body;
        public string ReplyTo;
    }
}
