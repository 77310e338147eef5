/*
 * Page code-behind whose constructor only builds its XAML-declared UI; no binding context is set
 * here.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class SuggestFeaturePage : ContentPage
{
    public SuggestFeaturePage()
    {
        InitializeComponent();
    }
}
