/*
 * Registration page code-behind that binds the injected view model, sizes the logo from the page
 * width on each layout pass, and keeps a tappable image as tall as the contact picker it focuses.
 */
using PelraNor.Helpers;
using PelraNor.ViewModels;

namespace PelraNor.Views;

public partial class RegistrationPage : ContentPage
{
    public RegistrationPage(RegisterViewModel vm)
    {
        InitializeComponent();
        this.BindingContext = vm;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Logo is 60% of width, capped at 350: width 400 gives 240, width 800 gives 480, which is
        // capped to 350.
        double size = 0.6 * width;
        LogoImage.WidthRequest = Math.Min(size, 350);
        LogoImage.HeightRequest = LogoImage.WidthRequest;

        LogoImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.logo_640.png");
    }

    void OnTapGestureRecognizerTapped(object sender, TappedEventArgs args)
    {
    }

    private void EmailEntry_Completed(object sender, EventArgs e)
    {
    }

    void Image_Tapped(System.Object sender, System.EventArgs e)
    {
        // Focusing is a UI call, so it goes through the main-thread helper.
        DeviceHelper.RunOnMainThread(() =>
        {
            ContactPicker.Focus();
        });
    }

    void ContactPicker_SizeChanged(System.Object sender, System.EventArgs e)
    {
        // While the picker reports a height of 0 or less, such as before its first layout, the
        // image keeps its previous height.
        Image.HeightRequest = ContactPicker.Height > 0 ? ContactPicker.Height : Image.HeightRequest;
    }
}
