/*
 * Defines the guest shapes exchanged with a service. GetGuestsResponse wraps a guest list, and
 * PostGuestInfo carries one guest's fields with its dates as strings. GuestDataTransport bundles
 * integer community, home and user ids with a guest id, the guest info and an auth string.
 */
using System.Collections.Generic;

namespace PelraNor.Models
{
    public class GetGuestsResponse
    {
        public List<Guest> Guests { get; set; }
    }

    public class PostGuestInfo
    {
        public string? PassTypeID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public string? Email { get; set; }
        /// <summary>
        /// Defaults to true, so a guest is posted as restricted unless cleared; unlike
        /// Guest.Restricted, this is a bool.
        /// </summary>
        public bool Restricted { get; set; } = true;
    }

    public class GuestDataTransport
    {
        public int CommunityId { get; set; }
        public int HomeId { get; set; }
        public int UserId { get; set; }
        public string GuestId { get; set; }
        public PostGuestInfo GuestInfo { get; set; }
        public string AuthString { get; set; }
    }
}
