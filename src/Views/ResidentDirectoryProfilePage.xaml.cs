/*
 * Builds the profile page and binds its XAML to the supplied view model.
 */
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class ResidentDirectoryProfilePage
{
	public ResidentDirectoryProfilePage(ResidentDirectoryProfileViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}
}
