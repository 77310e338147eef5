/*
 * Describes a community as seen by one user. It holds a numeric Id and a separate string
 * CommunityId, the name, address, office and phone, the user's role, and the resident keys.
 * ResidentContactKey is nullable.
 */
using PelraNor.Enums;

namespace PelraNor.Models
{
    public class Community
    {
        public long Id { get; set; }
        public string CommunityId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public long ResidentKey { get; set; }
        public int IsVms { get; set; }
        public Roles Role { get; set; }
        public string Office { get; set; }
        public string Phone { get; set; }
        public long UserId { get; set; }
        public int? ResidentContactKey { get; set; }
    }
}
