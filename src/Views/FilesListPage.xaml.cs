/*
 * Code-behind for a list of local files: the constructor sets the injected view model as binding
 * context, and the cell, tap and delete-menu handlers pass their work to it.
 */
using PelraNor.Behaviours;
using PelraNor.Models;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class FilesListPage : ContentPage
{
	public FilesListPage(FilesListViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	private void ViewCell_BindingContextChanged(object sender, EventArgs e)
	{
		if (!(BindingContext as FilesListViewModel)!.CanEdit)
		{
			var viewCell = (ViewCell)sender;

			// When editing is off, each cell loses its context actions as it is bound, so no
			// delete menu appears on it.
			viewCell.ContextActions.Clear();
		}
	}

    private void FileItem_Tapped(object sender, TappedEventArgs e)
    {
    }

    private void FilesItem_Tapped(object sender, ItemTappedEventArgs e)
    {
		if (e.Item is LocalFile x)
			(BindingContext as FilesListViewModel).SelectedFile = x;
    }

    private void DeleteItem_Clicked(object sender, System.EventArgs e)
    {
		if ((sender as MenuItem).BindingContext is LocalFile x)
			(BindingContext as FilesListViewModel).FileRemoveCommand.Execute(x);
    }
}
