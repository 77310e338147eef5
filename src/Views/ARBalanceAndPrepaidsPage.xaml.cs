/*
 * Builds the page's XAML layout, then binds it to the supplied BoardVueViewModel.
 */
namespace PelraNor.Views;

public partial class ARBalanceAndPrepaidsPage : ContentPage
{
    public ARBalanceAndPrepaidsPage(ViewModels.BoardVueViewModel vm)
    {
        InitializeComponent();
        this.BindingContext = vm;


    }

}
