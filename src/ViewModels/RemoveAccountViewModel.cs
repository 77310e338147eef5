/*
 * Backs an account removal screen. The remove command asks for confirmation, and only the Remove
 * choice runs the deletion, which calls the REST service with the stored user id and signs out on
 * success. Cancel navigates back. Both commands share one enable flag that is cleared while either
 * action runs.
 */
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
        // RemoveAccount is passed as the action for Remove; no action is passed for Cancel.
        await AlertMessageHelper.ShowAlertWithAction("", "Are you sure you want to delete your account?", "Remove",
            "Cancel", RemoveAccount, null);
    }

    private async void RemoveAccount()
    {
        IsBusy = true;
        CanExecuteCommands(false);

        // The user id is read from stored properties as a long, and the commands stay disabled
        // until the call returns.
        var response = await new RestManager().RemoveUserAccount(PropertiesManager.GetValue<long>("UserId"));
        if (response.IsSuccessStatusCode)
        {
            UserViewModel.SignOut();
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
        // NavigateBack is called synchronously, so the busy state lasts only for that call.
        NavigationManager.NavigateBack();
        IsBusy = false;
        CanExecuteCommands(true);
    }
    
    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)RemoveAccountCommand).ChangeCanExecute();
        ((Command)CancelCommand).ChangeCanExecute();
    }
}
