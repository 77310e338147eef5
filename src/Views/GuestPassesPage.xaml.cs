/*
 * Code-behind for a MAUI content page whose constructor only builds its XAML-declared layout.
 */
using Microsoft.Maui.Controls;

namespace PelraNor.Views;

public partial class GuestPassesPage : ContentPage
{
    public GuestPassesPage()
    {
        // Named XAML elements remain null until this call runs.
        InitializeComponent();
    }
}
