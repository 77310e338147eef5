/*
 * Carries a suggestion's message text, its community and a reply-to address.
 */
namespace PelraNor.Models
{
    public class FeatureSuggest
    {
        public string MessageText { get; set; }
        public Community Community { get; set; }
        public string replyTo { get; set; }
    }
}
