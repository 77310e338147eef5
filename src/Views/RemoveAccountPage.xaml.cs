/*
 * Code-behind for a XAML page whose constructor only builds the UI declared in markup.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class RemoveAccountPage : ContentPage
{
    public RemoveAccountPage()
    {
        InitializeComponent();
    }
}
