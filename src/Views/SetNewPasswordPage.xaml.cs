/*
 * Code-behind for a password page bound to a registration-completion view model; each size change
 * rescales the logo and picks one of three logo resources, and completing the first password entry
 * moves focus to the retype entry.
 */
using System;
using PelraNor.Helpers;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class SetNewPasswordPage : ContentPage
{
    private readonly RegistrationCompletionViewModel _vm;

    public SetNewPasswordPage(RegistrationCompletionViewModel vm)
    {
        InitializeComponent();

        _vm = vm;

        BindingContext = _vm;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // The logo stays square at 60% of the width, capped at 350; a width of 375 gives 225.
        var size = 0.6 * width;
        LogoImage.WidthRequest = Math.Min(size, 350.0);
        LogoImage.HeightRequest = LogoImage.WidthRequest;

        // The longer side picks the resource: a 375x667 portrait gets the 384 image, while equal
        // width and height match neither of the first two tests and get the 640 image.
        if (width < height && height <= 568.0 || width > height && width <= 568.0)
        {
            LogoImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.logo_288.png");
        }
        else if (width < height && height > 568.0 && height <= 667.0 || width > height && width > 568.0 && width <= 667.0)
        {
            LogoImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.logo_384.png");
        }
        else
        {
            LogoImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.logo_640.png");
        }
    }

    private void PasswordEntry_Completed(object sender, EventArgs e)
    {
        DeviceHelper.RunOnMainThreadAsync(async () =>
        {
            await Task.Delay(250);
            RetypedPasswordEntry.Focus();
        });
    }
}
