/*
 * Loads the light theme's XAML resources into this resource dictionary when it is constructed.
 */
using Microsoft.Maui.Controls;

namespace PelraNor.Resources
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
