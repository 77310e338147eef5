/*
 * Holds an account's balance, name, number and sort key as text. ToString returns the name for
 * display in text-bound controls.
 */
namespace PelraNor.Models
{
    public class BalanceAccountInfo
    {
        public double Balance {  get; set; } 
        public string AccountName { get; set; }
        public int ResidentAccount { get; set; }
        public string SortOrder { get; set; }
        public override string ToString()
        {
            return AccountName;
        }
    }
}
