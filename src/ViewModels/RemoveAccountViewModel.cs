using System.Windows.Input;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Views;
using Application = Microsoft.Maui.Controls.Application;

namespace PelraNor.ViewModels;

public class RemoveAccountViewModel : BaseViewModel
{
    public ICommand RemoveAccountCommand { get; protected set; }
    public ICommand CancelCommand { get; protected set; }

    public RemoveAccountViewModel()
    {
        RemoveAccountCommand = new Command(RemoveAccountQuestion, () => _canExecuteCommands);
        CancelCommand = new Command(Cancel, () => _canExecuteCommands);
    }

    private async void RemoveAccountQuestion()
    {
        await AlertMessageHelper.ShowAlertWithAction("", "Are you sure you want to delete your account?", "Remove",
            "Cancel", RemoveAccount, null);
    }

    private async void RemoveAccount()
    {
        IsBusy = true;
        CanExecuteCommands(false);

        var acntData = await new RestManager().RemoveUserAccount(Convert.ToInt64(PropertiesManager.GetValue<long>("UserId")));
        if (acntData.IsSuccessStatusCode)
        {
            NavigationManager.ClearNavigationStack();
            PropertiesManager.SetValue("UserId", -1);
            PropertiesManager.SetValue("LastName", (string)null);
            PropertiesManager.SetValue("FirstName", (string)null);
            PropertiesManager.SetValue("Email", (string)null);
            PropertiesManager.SetValue("Password", (string)null);
            PropertiesManager.SetValue("Token", (string)null);
            PropertiesManager.SetValue("StreetAndUnitNumber", (string)null);
            PropertiesManager.SetValue("City", (string)null);
            PropertiesManager.SetValue("State", (string)null);
            Settings.LastPassword = null;
            CommunityFeaturesHelper.FeaturesData.CurrentCommunity = null;

            Application.Current.MainPage = new NavigationPage(new LoginPage(new UserViewModel()))
            {
                BarTextColor = Colors.White,
            };
            PropertiesManager.SetValue("CurrentCommunityForPropertyDocumentsState", (string)null);
            Settings.PropertyDocumentsDates = null;
            CommunityListHelpers.ResetCommunityList();
        }
        else
        {
            await AlertMessageHelper.ShowAlert("", "An error occurred while deleting your account. Please try again later.");
        }

        CanExecuteCommands(true);
        IsBusy = false;
    }

    private void Cancel()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        NavigationManager.NavigateBack();
        IsBusy = false;
        CanExecuteCommands(true);
    }
    
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)RemoveAccountCommand).ChangeCanExecute();
    }
}
