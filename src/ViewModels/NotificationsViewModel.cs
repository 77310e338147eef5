/*
 * Lists the selected community's notifications, newest first and in alternating row colours, and
 * lets each one be removed. Picking a community stores it and its role and reloads the list. A
 * successful removal triggers a full reload. ManageCommand opens the app's system settings page,
 * and a label reports whether notifications are enabled.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Services;

namespace PelraNor.ViewModels;

/// <summary>
/// The notifications of the selected community, newest first; each can be removed. The device's
/// settings say whether this app may show notifications.
/// </summary>
public class NotificationsViewModel : BaseViewModel
{
    private ObservableCollection<Community> _communities;
    private Community _selectedCommunity;
    private ObservableCollection<Notification> _notificationsList = new ObservableCollection<Notification>();

    public ICommand ManageCommand { get; protected set; }
    public ICommand NotificationRemoveCommand { get; protected set; }

    public NotificationsViewModel()
    {
        // Opens the platform settings page for this app, where notification permission is changed.
        ManageCommand = new Command(() => AppInfo.Current.ShowSettingsUI());
        // The parameter passes through Convert.ToInt64, so a boxed int, a long or a numeric string
        // all work.
        NotificationRemoveCommand = new Command<object>(id => RemoveNotification(Convert.ToInt64(id)), id => _canExecuteCommands);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id)
            ?? Communities.FirstOrDefault();
    }

    public bool BackButtonIsVisible => true;

    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    public Community SelectedCommunity
    {
        get => _selectedCommunity;
        set
        {
            // Null and re-selecting the current community are ignored, so the list is reloaded
            // only on a real change.
            if (value != null && _selectedCommunity != value)
            {
                SetProperty(ref _selectedCommunity, value);
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue("Community", value);
                PropertiesManager.SetValue("Role", value.Role);
                LoadNotifications();
            }
        }
    }

    public string Community => SelectedCommunity?.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    /// <summary>
    /// Read on demand. A missing service counts as notifications turned off. No change notification
    /// is raised here when the setting changes.
    /// </summary>
    public string ManageActiveNotificationLabel =>
        DependencyService.Get<INotificationSettingsService>()?.AreNotificationsEnabled == true
            ? "Notifications are enabled for this app."
            : "Notifications are turned off for this app. Tap Manage to turn them on.";

    public ObservableCollection<Notification> NotificationsList
    {
        get => _notificationsList;
        set => SetProperty(ref _notificationsList, value);
    }

    private async void LoadNotifications()
    {
        // Offline, the current list stays as it is.
        if (!Conn)
            return;

        IsBusy = true;
        CanExecuteCommands(false);
        try
        {
            var response = await new RestManager().GetNotifications(SelectedCommunity);
            // A non-success status gives an empty list, which replaces whatever was shown.
            var list = response.IsSuccessStatusCode
                ? JsonConvert.DeserializeObject<List<Notification>>(await response.Content.ReadAsStringAsync())
                : new List<Notification>();
            var rows = list.OrderByDescending(n => n.Date).ToList();
            // Stripes follow the sorted order, so the newest row is white, the next gray, and so
            // on.
            for (var i = 0; i < rows.Count; i++)
                rows[i].BackgroundColor = i % 2 == 0 ? ColorsHelper.ListWhiteBackColor : ColorsHelper.ListGrayBackColor;
            NotificationsList = new ObservableCollection<Notification>(rows);
        }
        catch (HttpRequestException)
        {
            await AlertMessageHelper.ShowAlert("", "An error occurred while loading the notifications. Try again, please.", Localization.Resource.OK);
        }
        finally
        {
            CanExecuteCommands(true);
            IsBusy = false;
        }
    }

    private async void RemoveNotification(long id)
    {
        if (!Conn)
            return;

        // No busy indicator or command lock is set during the remove call itself.
        var response = await new RestManager().RemoveNotification(id);
        if (response.IsSuccessStatusCode)
            LoadNotifications();
        else
            await AlertMessageHelper.ShowAlert("", "An error occurred while removing the notification. Try again, please.", Localization.Resource.OK);
    }

    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)NotificationRemoveCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
    }
}
