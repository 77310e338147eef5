/*
 * Shows the resident's invoices for one community, grouped by status. The community picker's
 * setter stores the choice, refreshes that community's features and, when the invoice feature is
 * on, fetches and groups the invoices. Commands stay disabled from construction until the feature
 * refresh finishes.
 */
using System.Collections.ObjectModel;
using System.Net;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// Invoices: the resident's invoices in the selected community, grouped by status.
/// </summary>
public class InvoicesViewModel : BaseViewModel
{
    public InvoicesViewModel()
    {
        // Menu and back stay disabled until CheckCommunityFeature re-enables them after the first
        // feature refresh.
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Falls back to the first community when none matches the stored one; Communities[0]
        // throws on an empty list.
        SelectedCommunity = Communities.FirstOrDefault(x =>
            x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    ObservableCollection<Community> _communities;
    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    Community _selectedCommunity;
    public Community SelectedCommunity
    {
        get => _selectedCommunity;
        set
        {
            // Offline (Conn false) the assignment is ignored. The constructor's first selection
            // then leaves SelectedCommunity null and the commands disabled.
            if (Conn && value != null && _selectedCommunity != value)
            {
                _selectedCommunity = value;
                OnPropertyChanged();
                // Community is derived from SelectedCommunity, so its binding needs its own
                // notification.
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue(nameof(Community), value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckCommunityFeature();
            }
        }
    }

    public string Community => SelectedCommunity?.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    List<InvoicesGroup> _groups;
    public List<InvoicesGroup> Groups
    {
        get => _groups;
        set => SetProperty(ref _groups, value);
    }

    async void CheckCommunityFeature()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(SelectedCommunity, false);
        IsBusy = false;
        CanExecuteCommands(true);
        // Commands are re-enabled before the invoice fetch, so they stay usable while invoices
        // load.
        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.InvoiceMenuFeature))
            await LoadData();
    }

    async Task LoadData()
    {
        IsBusy = true;
        var response = await new RestManager().GetInvoices(SelectedCommunity.ResidentKey);
        IsBusy = false;
        // Records with statuses Paid, Open, Paid give two groups in order of first appearance:
        // Paid with two invoices, then Open with one.
        if (response.StatusCode == HttpStatusCode.OK)
            Groups = JsonConvert.DeserializeObject<List<Record>>(await response.Content.ReadAsStringAsync())
                .GroupBy(record => record.Status)
                .Select(group => new InvoicesGroup { GroupName = group.Key, Invoices = group.ToList() })
                .ToList();
        else
            await AlertMessageHelper.ShowAlert(string.Empty, Resource.NoDataForUser, Resource.OK);
    }

    /// <summary>
    /// Sets the shared flag and re-queries the menu and back commands so bound controls update.
    /// </summary>
    void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
    }
}
