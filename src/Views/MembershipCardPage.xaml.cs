/*
 * Builds the membership card page and shows at most one wallet button, chosen once in the
 * constructor by platform and device type.
 */
using Microsoft.Maui.Devices;

namespace PelraNor.Views;

public partial class MembershipCardPage : ContentPage
{
    public MembershipCardPage()
    {
        InitializeComponent();

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            AddToGPayBtn.IsVisible = false;
            // On an iOS tablet neither button shows; on other iOS devices only Apple Wallet does.
            AddToAppleWalletBtn.IsVisible = DeviceInfo.Idiom != DeviceIdiom.Tablet;
        }
        else
        {
            AddToGPayBtn.IsVisible = true;
            AddToAppleWalletBtn.IsVisible = false;
        }
    }
}
