/*
 * Lists invoices in groups; tapping a group flips that group's IsExpanded flag.
 */
using PelraNor.Models;

namespace PelraNor.Views;

public partial class InvoicesPage : ContentPage
{
    public InvoicesPage()
    {
        InitializeComponent();
    }

    void Group_Tapped(object sender, ItemTappedEventArgs e)
    {
        var group = (InvoicesGroup)e.Item;
        group.IsExpanded = !group.IsExpanded;
    }
}
