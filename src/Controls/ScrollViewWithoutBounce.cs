/*
 * A ScrollView subclass that adds no members or behavior here.
 */
namespace PelraNor.Controls
{
    public class ScrollViewWithoutBounce : ScrollView
    {
        public ScrollViewWithoutBounce()
        {
        }
    }
}
