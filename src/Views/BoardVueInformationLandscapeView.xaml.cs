/*
 * Whenever the data stack resizes, its width minus 10 is copied into the bound board view model.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class BoardVueInformationLandscapeView : ContentView
{
	public BoardVueInformationLandscapeView()
	{
		InitializeComponent();
	}

	private void DataBlock_SizeChanged(object sender, EventArgs e)
	{
		BoardVueViewModel viewModel = (BoardVueViewModel)BindingContext;
		// For example, a stack 300 units wide sets the size to 290.
		viewModel.BoardVueDataBlockSize = DataBlockStack.Width - 10;
	}
}
