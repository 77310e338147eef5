/*
 * Page whose XAML bindings read from the view model passed to its constructor.
 */
namespace PelraNor.Views;

public partial class OperationDetailPage : ContentPage
{
    public OperationDetailPage(ViewModels.BoardVueViewModel vm)
	{
        InitializeComponent();
        BindingContext = vm;
    }
}
