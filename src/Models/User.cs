namespace PelraNor.Models
{
    /// <summary>
    /// The signed-in user, as the sign-in call returns it.
    /// </summary>
    public class User
    {
        public long Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public string StreetAndUnitNumber { get; set; }
        public string City { get; set; }
        public string State { get; set; }
    }
}
