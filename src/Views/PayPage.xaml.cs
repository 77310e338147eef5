/*
 * Builds the XAML layout and uses the supplied PayPageViewModel as binding context.
 */
namespace PelraNor.Views;

public partial class PayPage : ContentPage
{
    public PayPage(ViewModels.PayPageViewModel vm)
    {
        InitializeComponent();
        this.BindingContext = vm;
    }
   



  
    

}
