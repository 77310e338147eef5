using PelraNor.Helpers;
using PelraNor.ViewModels;

namespace PelraNor.Views
{
    public partial class ChangeofAddressPage : ContentPage
    {
        public ChangeofAddressPage()
        {
            // Must run before any handler fires, since it creates the named entries that the
            // handlers focus.
            InitializeComponent();
        }

        private void DayTimePhoneNumberEntry_Completed(object sender, EventArgs e)
        {
            // The returned task is not awaited, so the handler returns at once and the focus
            // change happens only after the 250 ms wait.
            DeviceHelper.RunOnMainThreadAsync(async () =>
            {
                await Task.Delay(250);
                CellPhoneNumberEntry.Focus();
            });
        }

        private void CellPhoneNumberEntry_Completed(object sender, EventArgs e)
        {
            DeviceHelper.RunOnMainThreadAsync(async () =>
            {
                await Task.Delay(250);
                EmailAddressEntry.Focus();
            });
        }

        private void EmailAddressEntry_Completed(object sender, EventArgs e)
        {
            DeviceHelper.RunOnMainThreadAsync(async () =>
            {
                await Task.Delay(250);
                NewOwnerAddressEntry.Focus();
            });
        }

        private void NewOwnerAddressEntry_Completed(object sender, EventArgs e)
        {
            DeviceHelper.RunOnMainThreadAsync(async () =>
            {
                await Task.Delay(250);
                NewOwnerAddress2Entry.Focus();
            });
        }

        private void NewOwnerAddress2Entry_Completed(object sender, EventArgs e)
        {
            DeviceHelper.RunOnMainThreadAsync(async () =>
            {
                await Task.Delay(250);
                NewCityEntry.Focus();
            });
        }

        private void NewCityEntry_Completed(object sender, EventArgs e)
        {
            DeviceHelper.RunOnMainThreadAsync(async () =>
            {
                await Task.Delay(250);
                NewStateEntry.Focus();
            });
        }

        private void NewStateEntry_Completed(object sender, EventArgs e)
        {
            DeviceHelper.RunOnMainThreadAsync(async () =>
            {
                await Task.Delay(250);
                NewZipEntry.Focus();
            });
        }
    }
}
