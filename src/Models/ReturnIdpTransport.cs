/*
 * A call's outcome: whether it succeeded, with a message.
 */
namespace PelraNor.Models
{
    public class ReturnIdpTransport
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
