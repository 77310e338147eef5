/*
 * Login page code-behind: takes its view model by injection, sizes and loads the logo on each
 * layout pass, runs the view model's Apple sign-in command on tap, and moves focus to the password
 * field after email entry completes.
 */
using PelraNor.Controls;
using PelraNor.Helpers;
using PelraNor.ViewModels;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
namespace PelraNor.Views;

public partial class LoginPage : ContentPage
{
    double iOS_spec_size_galvara;
	public LoginPage(UserViewModel vm)
	{
		InitializeComponent();
		
		BindingContext = vm;
	}

    protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);
		// Logo is 60% of page width, capped at 350 and kept square: width 400 gives 240, width 800
		// gives 350.
		var w = width * 0.6;
		LogoImage.WidthRequest = double.Min(w,350);
		LogoImage.HeightRequest = LogoImage.WidthRequest;
		LogoImage.Source = PelraNor.Helpers.ImagesCache.GetImageFromResource("PelraNor.Images.logo_640.png");

    }
    void Apple_SignIn(object sender, EventArgs e)
    {
        (BindingContext as UserViewModel).SignInWithAppleCommand.Execute(null);
    }

    void EmailEntry_Completed(object sender, EventArgs e)
    {
		
		DeviceHelper.RunOnMainThreadAsync(async () =>
		{
			await Task.Delay(250);
            PasswordEntry.Focus();
		});
    }
}
