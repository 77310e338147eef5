/*
 * Landing screen, bound to a LandingViewModel that it creates itself.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class LandingPage : ContentPage
{
    public LandingPage()
    {
        InitializeComponent();
        BindingContext = new LandingViewModel();
    }
}
