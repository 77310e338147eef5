using PelraNor.ViewModels;

namespace PelraNor.Views;

/// <summary>
/// Picks a file from a cloud drive: folders open in place, a file is handed to the caller.
/// </summary>
public partial class FilesPage : ContentPage
{
    public FilesPage(FilesViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private void FilesItem_Tapped(object sender, ItemTappedEventArgs e)
    {
        var command = ((FilesViewModel)BindingContext).FileSelectCommand;
        if (command.CanExecute(e.Item))
            command.Execute(e.Item);
    }
}
