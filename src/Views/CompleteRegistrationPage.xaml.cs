/*
 * Binds the page to its injected registration-completion view model, resizes and swaps the logo
 * image on every size change, and moves focus to the retype-password entry after the password
 * entry completes.
 */
using PelraNor.ViewModels;
using PelraNor.Helpers;

namespace PelraNor.Views;

public partial class CompleteRegistrationPage : ContentPage
{
	private RegistrationCompletionViewModel _vm;

	public CompleteRegistrationPage(RegistrationCompletionViewModel vm)
	{
		InitializeComponent();
		_vm = vm;
		BindingContext = _vm;
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		var _width = 0.6 * width;
		// The logo is 60% of the page width, capped at 350, and its height matches so it stays
		// square. For example, a width of 400 gives 240, and a width of 800 gives 350.
		LogoImage.WidthRequest = double.Min(_width, 350);
		LogoImage.HeightRequest = LogoImage.WidthRequest;

		// for regirster page we will change the logo based on window height
		if ((width < height && height <= 568) || (width > height && width <= 568))
			LogoImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.logo_288.png");
        else if ((width < height && height > 568 && height <= 667) || (width > height && width > 568 && width <= 667))
            LogoImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.logo_384.png"); 
        else
            LogoImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.logo_640.png");
    }

	void PasswordEntry_Completed(object sender, EventArgs e)
	{
		// better to wait a bit for focus shift
		DeviceHelper.RunOnMainThreadAsync(async () =>
		{
			// The focus change runs on the main thread after the pause.
			await Task.Delay(250);
			RetypedPasswordEntry.Focus();
		});
		
	}
}
