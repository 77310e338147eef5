/*
 * Loads its XAML layout; the code-behind adds no behavior.
 */
namespace PelraNor.Views;

public partial class MenuPage : ContentPage
{
    public MenuPage()
    {
        InitializeComponent();
    }
}
