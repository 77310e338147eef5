/*
 * Code-behind for a .NET MAUI page: the constructor builds its XAML-declared controls; two
 * handlers take WebView navigation events.
 */
namespace PelraNor.Views;

public partial class Etrack30Page : ContentPage
{
	public Etrack30Page()
	{
		InitializeComponent();
	}

	private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
	{
	}

	private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
	{
	}
}
