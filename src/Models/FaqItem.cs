/*
 * Maps an FAQ entry's category, question and answer from lowercase JSON names. It adds a height
 * that starts at zero and a visibility flag that starts false.
 */
using Newtonsoft.Json;

namespace PelraNor.Models
{
    public class FaqItem
    {
        [JsonProperty("category")]
        public string? Category {  get; set; }

        [JsonProperty("question")]
        public string? Question { get; set;}

        [JsonProperty("answer")]
        public string? Answer { get; set; }

        public double Height { get; set; } = 0;

        public bool IsVisible { get; set; } = false;
    }
}
