namespace PelraNor.Models
{
    /// <summary>
    /// One landing tile and menu entry: Tag names the page it opens, MenuFeature the flag that shows it.
    /// </summary>
    public class QuickAccessItemData
    {
        public string Name { get; set; }
        public string Tag { get; set; }
        public ImageSource Icon { get; set; }
        public string MenuFeature { get; set; }
        public string Group { get; set; }
    }
}
