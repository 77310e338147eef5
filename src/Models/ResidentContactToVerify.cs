namespace PelraNor.Models
{
    /// <summary>
    /// A resident's contact as the completion code decodes it, and the registration sent back with
    /// the chosen password.
    /// </summary>
    public class ResidentContactToVerify
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public long ResidentKey { get; set; }
        public int ContactKey { get; set; }
        public string Password { get; set; }
    }
}
