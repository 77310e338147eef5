/*
 * Holds four nullable decimal figures: operating, reserve, year-to-date net and open AR balance.
 */
namespace PelraNor.Models
{
    public class BoardVueInfo
    {
        public decimal? Operating {  get; set; }
        public decimal? Reserve { get; set; }
        public decimal? YearToDateNet { get; set; }
        public decimal? OpenARBalance { get; set; }
    }
}
