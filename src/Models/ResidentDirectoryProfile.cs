namespace PelraNor.Models
{
    /// <summary>
    /// The user's own listing in a community's resident directory. The Is* switches say which
    /// fields the directory shows to other residents.
    /// </summary>
    public class ResidentDirectoryProfile
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Nickname { get; set; }
        public string Email { get; set; }
        public string CellPhone { get; set; }
        public string HomePhone { get; set; }
        public bool IsListing { get; set; }
        public bool IsEmail { get; set; }
        public bool IsCellPhone { get; set; }
        public bool IsHomePhone { get; set; }
    }
}
