using PelraNor.ViewModels;

namespace PelraNor.Views;

/// <summary>
/// Picks a file from a cloud drive: folders open in place, a picked file is handed to the caller.
/// </summary>
public partial class FilesPage : ContentPage
{
    public FilesPage(FilesViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
