/*
 * A Label subclass that adds no members or behavior here.
 */
namespace PelraNor.Controls
{
    public class IndependentFontSizeLabel : Label
    {
        public IndependentFontSizeLabel()
        {
        }
    }
}
