/*
 * Calls InitializeComponent, then binds the page to the DisplayImageViewModel passed to its
 * constructor.
 */
using PelraNor.Controls;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class DisplayImagePage: ContentPage
{
	public DisplayImagePage(DisplayImageViewModel vm)
	{
        InitializeComponent();
        BindingContext = vm;
    }
}
