/*
 * Holds one charge code's nullable balance and a color for showing its row.
 */
namespace PelraNor.Models
{
    public class ARBalanceAndPrepaids
    {
        public string? ChargeCode { get; set; }
        public decimal? Balance { get; set; }
        public Color BackgroundColor { get; set; }
    }
}
