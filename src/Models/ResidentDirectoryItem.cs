using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;

namespace PelraNor.Models
{
    /// <summary>
    /// One listing of the resident directory. The server leaves out the fields the resident keeps
    /// private, so a field is shown only when it has a value.
    /// </summary>
    public class ResidentDirectoryItem
    {
        public string Name { get; set; }
        public string Nickname { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Email { get; set; }
        public string CellPhone { get; set; }
        public string HomePhone { get; set; }

        [JsonIgnore]
        public string NameWithNickname => string.IsNullOrEmpty(Nickname) ? Name : $"{Name} ({Nickname})";
        [JsonIgnore]
        public bool AddressVisible => !string.IsNullOrEmpty(Address);
        [JsonIgnore]
        public bool EmailVisible => !string.IsNullOrEmpty(Email);
        [JsonIgnore]
        public bool CellPhoneVisible => !string.IsNullOrEmpty(CellPhone);
        [JsonIgnore]
        public bool HomePhoneVisible => !string.IsNullOrEmpty(HomePhone);

        [JsonIgnore]
        public Color BackgroundColor { get; set; }
        [JsonIgnore]
        public FormattedString EmailsFormattedString { get; set; }
    }
}
