namespace PelraNor.Models
{
    /// <summary>
    /// The visible tiles of one group (Account, Association, Forms, BoardVue, Settings).
    /// </summary>
    public class QuickAccessGroup : List<QuickAccessItemData>
    {
        public string Name { get; }

        public QuickAccessGroup(string name, IEnumerable<QuickAccessItemData> items) : base(items)
        {
            Name = name;
        }
    }
}
