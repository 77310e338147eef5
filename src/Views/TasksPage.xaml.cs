/*
 * Loads its XAML layout; the code-behind adds no behavior.
 */
namespace PelraNor.Views;

public partial class TasksPage : ContentPage
{
    public TasksPage()
    {
        InitializeComponent();
    }
}
