/*
 * Carries a change-of-address request: the community and user, daytime and cell phones, email, and
 * the new street lines, city, state and zip.
 */
namespace PelraNor.Models
{
    public class ChangeofAddress
    {
        public Community Community { get; set; }
        public string UserId { get; set; }
        public string DaytimePhone { get; set; }
        public string CellPhone { get; set; }
        public string EmailAddress { get; set; }
        public string NewAddress { get; set; }
        public string NewAddress2 { get; set; }
        public string NewCity { get; set; }
        public string NewState { get; set; }
        public string NewZip { get; set; }
    }
}
