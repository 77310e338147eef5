/*
 * Describes one feature's state for a community: its name and id, whether it is active, optional
 * exception text, and an endpoint with its shared secret.
 */
namespace PelraNor.Models
{
    public class CommunityFeature
    {
        public long Id { get; set; }
        public long CommunityId { get; set; }
        public string Feature { get; set; }
        public bool IsActive { get; set; }
        public string? ExceptionText { get; set; }
        public int FeatureId { get; set; }
        public string Endpoint { get; set; }
        public string SharedSecret { get; set; }
    }
}
