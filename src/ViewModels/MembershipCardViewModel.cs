/*
 * Shows a membership card for the selected community. Choosing a community saves it and its role,
 * refreshes that community's feature flags, and, if the membership card feature is active, fetches
 * the card holder's name and code for the stored email and resident key. When no card comes back,
 * an alert offers to write to support and then leaves the card page. Adding to a wallet requests
 * an Apple or Google pass, depending on the platform. One flag, _canExecuteCommands, gates the
 * commands and is switched off around each asynchronous step.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Services;
using PelraNor.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using Application = Microsoft.Maui.Controls.Application;

namespace PelraNor.ViewModels;

public class MembershipCardViewModel : BaseViewModel
{
    public MembershipCardViewModel()
    {
        // The lambda reads _canExecuteCommands on every query. CanExecuteCommands calls
        // ChangeCanExecute so that bound controls query it again.
        AddToWalletCommand = new Command(AddToWallet, () => _canExecuteCommands);

        // Commands start disabled. CheckCommunityFeature re-enables them once the features are
        // updated.
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);

        // The placeholder code stays until LoadData replaces it with the real card number.
        Code = "0";

        // Falls back to the first community when the stored one is missing or no longer listed. If
        // Communities is empty, indexing it throws.
        SelectedCommunity = Communities.FirstOrDefault(x =>
            x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    private string _code;

    public string Code
    {
        get => _code;
        set
        {
            if (_code != value)
            {
                _code = value;
                OnPropertyChanged();
            }
        }
    }

    private string _fullName;

    public string FullName
    {
        get => _fullName;
        set
        {
            if (_fullName != value)
            {
                _fullName = value;
                OnPropertyChanged();
            }
        }
    }

    ObservableCollection<Community> _communities;

    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set
        {
            if (_communities == value)
                return;
            _communities = value;
            OnPropertyChanged();
        }
    }

    private Community _selectedCommunity;
    public Dictionary<string, int> res;

    public Community SelectedCommunity
    {
        get => _selectedCommunity;
        set
        {
            // The assignment is ignored entirely while Conn is false, so nothing is saved or
            // reloaded.
            if (Conn)
                if (_selectedCommunity != value)
                {
                    _selectedCommunity = value;
                    OnPropertyChanged();
                    // Community is derived from SelectedCommunity.Name, so it needs its own change
                    // notification.
                    OnPropertyChanged(nameof(Community));
                    PropertiesManager.SetValue(nameof(Community), value);
                    PropertiesManager.SetValue("Role", value.Role);
                    // Runs last, so the saved community and role are in place before the features
                    // and card data reload.
                    CheckCommunityFeature();
                }
        }
    }

    public string Community => SelectedCommunity.Name;

    public ICommand AddToWalletCommand { get; protected set; }

    private async void CheckCommunityFeature()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(SelectedCommunity, false);
        CanExecuteCommands(true);
        IsBusy = false;

        // Card data is loaded only after the feature flags are updated, and only when the
        // community has the membership card feature.
        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants
                .CommunityMembershipCardMenuFeature))
        {
            await LoadData();
        }
    }

    private async Task LoadData()
    {
        IsBusy = true;
        var response =
            await new RestManager().GetMembershipCardName(PropertiesManager.GetValue<string>("Email"),
                SelectedCommunity.ResidentKey);
        IsBusy = false;
        if (response.StatusCode == System.Net.HttpStatusCode.OK)
        {
            string content = response.Content.ReadAsStringAsync().Result;
			try
			{
				 // The body is expected to be a JSON object mapping the holder's name to an
				 // integer code. For example, {"Name": 1234} gives FullName "Name" and Code
				 // "1234".
				 res = JsonConvert.DeserializeObject<Dictionary<string,int>>(content);
			}
			catch
			{
				// Invalid JSON is treated the same as a missing card.
				ShowNoDataDialog();
				return;
			}

            if (res != null && res.Count > 0)
            {
                // Only the first entry is used. Any others are ignored.
                KeyValuePair<string, int> firstRec = res.First();
                Code = firstRec.Value.ToString();
                FullName = firstRec.Key;
            }
            else ShowNoDataDialog();
        }
        else
        {
			ShowNoDataDialog();
        }
        IsBusy = false;
    }

    private async void ShowNoDataDialog()
    {
        // Set by either button callback, so the loop below can tell when the alert has been
        // answered.
        bool hasResult = false;

        await AlertMessageHelper.ShowAlertWithAction(string.Empty,
            "We are sorry, there is no Membership Card for you. If you are a current resident of the community, please contact customer service for assistance.",
            Resource.Contact,
            Resource.Cancel,
        () => { hasResult = true; OpenMailAssistance(); }, 
        () => { hasResult = true; });

        // Checks every 50 ms and also stops once no popup is active, so closing the alert any
        // other way still ends the wait.
        while (!hasResult)
        {
            await Task.Delay(50);
            if(!AlertMessageHelper.HasActivePopup())
            {
                hasResult = true;
            }
        }
        // Goes back only when the card page is the current detail page, so the user is not
        // navigated away from some other page. Navigation errors are swallowed.
        Page m = Application.Current.MainPage;
        if (m is FlyoutPage masterPage)
        {
            if (masterPage.Detail is NavigationPage navDetail)
            {
                if (navDetail.CurrentPage.GetType() == typeof(MembershipCardPage))
                {
                    try
                    {
                        NavigationManager.NavigateBack();
                    }
                    catch { }
                }
            }
        }
    }

    async void OpenMailAssistance()
    {
        if (Conn)
        {
            // The resident key goes in the subject so support can identify the account.
            string subject = $"Account #{SelectedCommunity.ResidentKey} has no Membership Card";

            string[] recipients = new[] { "support@membership.example" };

            EmailMessage emailMessage = new EmailMessage
            {
                Subject = subject,
                BodyFormat = EmailBodyFormat.PlainText,
                To = new List<string>(recipients)
            };

            try
            {
                await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(emailMessage);
                await Task.Delay(1000);
            }
            catch (Exception)
            {
                // Any failure from ComposeAsync is reported as email being unsupported.
                await AlertMessageHelper.ShowAlert(string.Empty, "Email is not supported on this device", Resource.OK);
            }
        }
    }
    private async void AddToWallet()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        // On any platform other than iOS or Android, no request is made and the commands are
        // simply re-enabled.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // The pass request is built from the selected community and the current Code.
            HttpResponseMessage res = await new RestManager().GetAppleWalletPass(new(SelectedCommunity, Code));

            if (res.IsSuccessStatusCode)
            {
                byte[] passData = await res.Content.ReadAsByteArrayAsync();
            }
            else
                await AlertMessageHelper.ShowAlert(string.Empty, "An error occurred while creating a pass. Please, " +
                    "try again or contact the administrator.", Resource.OK);
        }
        else if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            HttpResponseMessage res = await new RestManager().GetGPayWalletPass(new(SelectedCommunity, Code));

            if (res.IsSuccessStatusCode)
            {
                string passData = await res.Content.ReadAsStringAsync();
                // On Android, the response body is read as text and handed to WalletService.
                WalletService.AddPassToGPay(passData);
            }
            else
                await AlertMessageHelper.ShowAlert(string.Empty, "An error occurred while creating a pass. Please, " +
                    "try again or contact the administrator.", Resource.OK);
        }

        IsBusy = false;
        CanExecuteCommands(true);
    }

    public void ToMainPage()
    {
        if (Conn)
        {
            // Commands are disabled while navigation starts and re-enabled afterwards.
            CanExecuteCommands(false);
            NavigationManager.NavigateTo(new NavigationPage(new LandingPage()));
            CanExecuteCommands(true);
        }
    }

    /// <summary>
    /// ShowMenuCommand and BackCommand are inherited. All three casts require each command to be a
    /// Command instance.
    /// </summary>
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)AddToWalletCommand).ChangeCanExecute();
    }
}
