/*
 * Describes a guest pass with ids, names, permitted days, optional dates, plate, email and denial
 * and restriction flags as strings. The JsonIgnore members are display helpers computed or set
 * locally, and they stay out of JSON.
 */
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using System;

namespace PelraNor.Models
{
    public class Guest
    {
        public string GuestID { get; set; }
        public string HomeID { get; set; }
        public string? PartyID { get; set; }
        public string? PartyAttendeeID { get; set; }
        public string DaysPermitted { get; set; }
        public string? PassTypeID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string? Company { get; set; }
        public string? PartyName { get; set; }
        public string? Notes { get; set; }
        public DateTime? StartDate { get; set; }    
        public DateTime? EndDate { get; set; }
        public string? LicensePlate { get; set; }
        public string? Email { get; set; }
        public string? WasDenied { get; set; }
        public string? Restricted { get; set; }

        [JsonIgnore]
        public string GuestDates
        {
            get
            {
                // Empty unless both dates exist; otherwise the result reads "MM/dd/yy - MM/dd/yy".
                // The "/" in the format is replaced by the current culture's date separator.
                return (!StartDate.HasValue || !EndDate.HasValue)
                    ? string.Empty
                    : StartDate.Value.ToString("MM/dd/yy") + " - " + EndDate.Value.ToString("MM/dd/yy");
            }
        }

        [JsonIgnore]
        public string GuestFriendlyName { get => LastName + ", " + FirstName; }

        [JsonIgnore]
        public bool HasEmail { get => !string.IsNullOrEmpty(this.Email); }

        [JsonIgnore]
        public Color BackColor { get; set; }
        [JsonIgnore]
        public bool IsExpired
        {
            get
            {
                // A missing EndDate makes the lifted comparison false, so a guest with no end date
                // never counts as expired. A guest ending today is not expired either, because
                // only end dates before today's midnight count.
                return EndDate < DateTime.Now.Date;
            }
        }
    }
}
