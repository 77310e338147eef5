/*
 * Shows the resident's balance accounts and the charges of the chosen account, and opens the
 * community's payment portal outside the app. Choosing a community stores it and its role,
 * refreshes its features, and loads data only when the pay-and-balance feature is active. LoadData
 * fetches every charge once; each account selection then filters that list without another server
 * call.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// Amount Due: the resident's accounts with their balances and the charges of the chosen one.
/// Paying happens on the community's payment portal (the feature's Endpoint), opened outside the app.
/// </summary>
public class PayPageViewModel : BaseViewModel
{
    /// <summary>
    /// Every charge from the last load, across all accounts; SelectedAccount filters this list, so
    /// it must be filled before SelectedAccount is set.
    /// </summary>
    List<FeeAndCharge> _allCharges = new();

    public PayPageViewModel()
    {
        // PayCommand must exist before CanExecuteCommands runs, because that method casts it and
        // calls ChangeCanExecute on it.
        PayCommand = new Command(Pay, () => _canExecuteCommands);
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Falls back to the first community when none is stored or the stored one is no longer
        // listed; an empty list makes Communities[0] throw. The assignment starts the feature
        // check and data load.
        SelectedCommunity = Communities.FirstOrDefault(x =>
            x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    public ICommand PayCommand { get; protected set; }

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
            // Ignored without a connection, for null, or for the community already chosen, so
            // choosing it again does not reload.
            if (Conn && value != null && _selectedCommunity != value)
            {
                _selectedCommunity = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue(nameof(Community), value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckCommunityFeature();
            }
        }
    }

    public string Community => SelectedCommunity?.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    List<BalanceAccountInfo> _accounts;
    public List<BalanceAccountInfo> Accounts
    {
        get => _accounts;
        set => SetProperty(ref _accounts, value);
    }

    BalanceAccountInfo _selectedAccount;
    public BalanceAccountInfo SelectedAccount
    {
        get => _selectedAccount;
        set
        {
            SetProperty(ref _selectedAccount, value);
            // Keeps only charges whose ResidentAccount equals the account's; a null account
            // matches charges with a null ResidentAccount. Rows alternate by index, first white,
            // second gray, and the colors are written onto the FeeAndCharge objects held in
            // _allCharges.
            var charges = _allCharges.Where(c => c.ResidentAccount == value?.ResidentAccount).ToList();
            for (int i = 0; i < charges.Count; i++)
                charges[i].BackgroundColor = i % 2 == 0 ? ColorsHelper.ListWhiteBackColor : ColorsHelper.ListGrayBackColor;
            Charges = charges;
        }
    }

    List<FeeAndCharge> _charges;
    public List<FeeAndCharge> Charges
    {
        get => _charges;
        set => SetProperty(ref _charges, value);
    }

    async void CheckCommunityFeature()
    {
        // Commands stay disabled while features refresh and are enabled again before LoadData,
        // which only sets IsBusy.
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(SelectedCommunity, false);
        IsBusy = false;
        CanExecuteCommands(true);
        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.PayAndViewBalanceMenuFeature))
            await LoadData();
    }

    async Task LoadData()
    {
        IsBusy = true;
        try
        {
            // The two requests run one after the other and both must return OK; otherwise nothing
            // is replaced and the no-data alert is shown.
            var balances = await new RestManager().GetBalanceAccounts(SelectedCommunity.ResidentKey);
            var charges = await new RestManager().GetFeesAndCharges(SelectedCommunity.ResidentKey);
            if (balances.StatusCode == HttpStatusCode.OK && charges.StatusCode == HttpStatusCode.OK)
            {
                _allCharges = JsonConvert.DeserializeObject<List<FeeAndCharge>>(await charges.Content.ReadAsStringAsync());
                Accounts = JsonConvert.DeserializeObject<List<BalanceAccountInfo>>(await balances.Content.ReadAsStringAsync());
                // Selecting the first account, or null for an empty list, filters and colors its
                // charges.
                SelectedAccount = Accounts.FirstOrDefault();
            }
            else
                await AlertMessageHelper.ShowAlert(string.Empty, Resource.NoDataForUser, Resource.OK);
        }
        finally
        {
            IsBusy = false;
        }
    }

    async void Pay()
    {
        // The address comes from the pay feature's Endpoint as loaded by the last feature refresh;
        // a missing feature or empty Endpoint shows the no-data alert instead.
        var portal = CommunityFeaturesHelper.FeaturesData.GetFeatureById(Constants.PayAndViewBalanceMenuFeature)?.Endpoint;
        if (string.IsNullOrEmpty(portal))
        {
            await AlertMessageHelper.ShowAlert(string.Empty, Resource.NoDataForUser, Resource.OK);
            return;
        }
        await Launcher.OpenAsync(new Uri(portal));
    }

    void CanExecuteCommands(bool value)
    {
        // One flag gates PayCommand and the base class's menu and back commands; ChangeCanExecute
        // makes bound controls query it again.
        _canExecuteCommands = value;
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)PayCommand).ChangeCanExecute();
    }
}
