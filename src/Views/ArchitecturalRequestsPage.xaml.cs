/*
 * Lists architectural requests; tapping a row flips that request's IsExpanded flag.
 */
using PelraNor.Models;

namespace PelraNor.Views;

public partial class ArchitecturalRequestsPage : ContentPage
{
    public ArchitecturalRequestsPage()
    {
        InitializeComponent();
    }

    void Request_Tapped(object sender, ItemTappedEventArgs e)
    {
        var request = (ArchitecturalRequestsList)e.Item;
        request.IsExpanded = !request.IsExpanded;
    }
}
