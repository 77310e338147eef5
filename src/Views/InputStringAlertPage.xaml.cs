/*
 * A popup page that asks for a string; OK closes it and leaves the typed text in place, while
 * Cancel sets IsCancel on the bound transfer object and clears the text first.
 */
namespace PelraNor.Views;

public partial class InputStringAlertPage
{
    public InputStringAlertPage()
    {
        InitializeComponent();
    }

    public InputStringAlertPage(Helpers.AlertMessageHelper.TransferInfoClass viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;

        if (DeviceInfo.Platform == DevicePlatform.Android) (entryText).TextColor = Colors.White;
    }

    /// <summary>
    /// OK sets no flag, so IsCancel keeps whatever value it had before.
    /// </summary>
    private async void BtnOK_Clicked(object sender, EventArgs e)
    {
        await Mopups.Services.MopupService.Instance.RemovePageAsync(this);
    }

    private async void BtnCancel_Clicked(object sender, EventArgs e)
    {
        // nome string is empty if user clicks cancel
        if (BindingContext is Helpers.AlertMessageHelper.TransferInfoClass data) data.IsCancel = true;
        (entryText).Text = "";
        await Mopups.Services.MopupService.Instance.RemovePageAsync(this);
    }

    /// <summary>
    /// The entry takes focus whenever the popup's size changes, including its first layout.
    /// </summary>
    private void PopupPage_SizeChanged(object sender, EventArgs e)
    {
        (entryText).Focus();
    }
}
