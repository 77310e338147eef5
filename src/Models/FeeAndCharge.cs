/*
 * Holds a fee's description, nullable amount, row background color and resident account number.
 */
namespace PelraNor.Models
{
    public class FeeAndCharge
    {
        public string? Description {  get; set; }
        public double? Amount { get; set; }
        public Color BackgroundColor { get; set; }
        public int ResidentAccount { get; set; }
    }
}
