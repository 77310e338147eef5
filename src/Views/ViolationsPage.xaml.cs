/*
 * Passes a tapped row to OpenAttachmentCommand; the binding context must be a ViolationsViewModel,
 * or the cast throws.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class ViolationsPage : ContentPage
{
    public ViolationsPage()
    {
        InitializeComponent();
    }

    void Step_Tapped(object sender, ItemTappedEventArgs e)
    {
        ((ViolationsViewModel)BindingContext).OpenAttachmentCommand.Execute(e.Item);
    }
}
