/*
 * Shows a Mopups popup for text entry bound to a TransferInfoClass; OK only closes it, Cancel sets
 * IsCancel and blanks the entry before closing, and each size change refocuses the entry.
 */
using PelraNor.Helpers;
using Mopups.Pages;
using Mopups.Services;

namespace PelraNor.Views;

public partial class InputMaskedStringPage : PopupPage
{


    public InputMaskedStringPage()
    {
        InitializeComponent();
    }
    public InputMaskedStringPage(AlertMessageHelper.TransferInfoClass viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;

        if (DeviceInfo.Platform == DevicePlatform.Android)
            entryText.TextColor = Colors.White;
    }
    private async void BtnOK_Clicked(object sender, EventArgs e)
    {
        // IsCancel is left unchanged here, which is how OK differs from Cancel.
        await MopupService.Instance.RemovePageAsync(this);
    }
    private async void BtnCancel_Clicked(object sender, EventArgs e)
    {
        if (BindingContext is AlertMessageHelper.TransferInfoClass data)
            data.IsCancel = true;

        entryText.Text = "";
        await MopupService.Instance.RemovePageAsync(this);
    }

    private void PopupPage_SizeChanged(object sender, EventArgs e)
    {
        // Runs on every size change, not just the first layout.
        entryText.Focus();
    }
}
