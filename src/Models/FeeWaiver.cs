/*
 * Carries a fee waiver request: community and user, fee type, the amount as text, daytime phone,
 * email and the reason.
 */
namespace PelraNor.Models
{
    public class FeeWaiver
    {
        public Community Community { get; set; }
        public string UserId { get; set; }
        public string FeeType { get; set; }
        public string Amount { get; set; }
        public string DaytimePhone { get; set; }
        public string EmailAddress { get; set; }
        public string ReasonForRequest { get; set; }
    }
}
