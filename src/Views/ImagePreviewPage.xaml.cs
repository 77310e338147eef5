/*
 * Page whose XAML bindings resolve against the view model passed to its constructor.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;
public partial class ImagePreviewPage : ContentPage
{
    public ImagePreviewPage(ImagePreviewViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
