/*
 * Lists a community's FAQ by category and filters it by search text. Choosing a community
 * refreshes its features; if the FAQ feature is on, RefreshFaqItems downloads the items into
 * _faqItems. FilterFaqItems rebuilds FaqGroups from _faqItems each time the search runs, is
 * cleared, or the data reloads. Commands are disabled for the whole check-and-load.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;

namespace PelraNor.ViewModels;

/// <summary>
/// The selected community's FAQ: questions grouped by category in expanders, filtered by the
/// search text (question or answer).
/// </summary>
public class CommunityFaqViewModel : BaseViewModel
{
    /// <summary>
    /// One expander row. Its plus or minus image follows IsExpand.
    /// </summary>
    public class FaqGroup : BindabbleBase
    {
        private bool _isExpand;

        public string Category { get; set; }
        public List<FaqItem> FaqItems { get; set; }
        public ImageSource Image => IsExpand ? ImagesCache.MinusForListsImage : ImagesCache.PlusForListsImage;

        public bool IsExpand
        {
            get => _isExpand;
            // Image is derived from IsExpand, so its change must be raised too or the icon would
            // not switch.
            set { SetProperty(ref _isExpand, value); OnPropertyChanged(nameof(Image)); }
        }
    }

    private ObservableCollection<Community> _communities;
    private Community _selectedCommunity;
    /// <summary>
    /// Starts empty, so HasFaqItems is false and filtering yields no groups before any load.
    /// </summary>
    private List<FaqItem> _faqItems = new List<FaqItem>();
    private List<FaqGroup> _faqGroups;
    private string _searchText;
    private string _noFaqItemsText;

    public CommunityFaqViewModel()
    {
        SearchCommand = new Command(FilterFaqItems, () => _canExecuteCommands);
        // Clearing empties the text and refilters, which shows every group again, collapsed.
        ClearSearchCommand = new Command(() => { SearchText = string.Empty; FilterFaqItems(); }, () => _canExecuteCommands);
        CanExecuteCommands(false);
        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
    }

    public ICommand SearchCommand { get; protected set; }
    public ICommand ClearSearchCommand { get; protected set; }

    public ObservableCollection<Community> Communities
    {
        get => _communities;
        set => SetProperty(ref _communities, value);
    }

    public bool BackButtonIsVisible => true;

    public Community SelectedCommunity
    {
        get => _selectedCommunity;
        set
        {
            // Choosing the same community again skips the feature check and reload.
            if (_selectedCommunity != value)
            {
                SetProperty(ref _selectedCommunity, value);
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue("Community", value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckFeatureAvailable();
            }
        }
    }

    public string Community => SelectedCommunity.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    public List<FaqGroup> FaqGroups
    {
        get => _faqGroups;
        set => SetProperty(ref _faqGroups, value);
    }

    /// <summary>The search bar shows once the community has any question at all.</summary>
    public bool HasFaqItems => _faqItems.Count > 0;

    public string NoFaqItemsText
    {
        get => _noFaqItemsText;
        set => SetProperty(ref _noFaqItemsText, value);
    }

    public string SearchText
    {
        get => _searchText;
        set => SetProperty(ref _searchText, value);
    }

    private async void CheckFeatureAvailable()
    {
        CanExecuteCommands(false);
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity);

        if (CommunityFeaturesHelper.FeaturesData.CheckIsCommunityFeatureActive(Constants.CommunityFAQMenuFeature))
            await RefreshFaqItems();

        CanExecuteCommands(true);
    }

    public async Task RefreshFaqItems()
    {
        IsBusy = true;
        try
        {
            var response = await new RestManager().GetCommunityFaq(_selectedCommunity);
            // A failed status gives an empty list, and the catch below does the same for any
            // exception. Either way the page shows the no-items text.
            _faqItems = response.IsSuccessStatusCode
                ? JsonConvert.DeserializeObject<List<FaqItem>>(await response.Content.ReadAsStringAsync())
                : new List<FaqItem>();
        }
        catch
        {
            _faqItems = new List<FaqItem>();
        }
        // HasFaqItems is computed from _faqItems, so its change is raised by hand after the
        // reload.
        OnPropertyChanged(nameof(HasFaqItems));
        FilterFaqItems();
        IsBusy = false;
    }

    private void FilterFaqItems()
    {
        // A null search counts as empty, and surrounding spaces are ignored.
        var search = SearchText?.Trim() ?? "";
        // An item matches when its question or answer contains the text, ignoring case; a null
        // question or answer never matches. Matches are grouped by Category in order of first
        // appearance. Groups open expanded while searching and collapsed otherwise.
        FaqGroups = _faqItems
            .Where(x => search.Length == 0
                || (x.Question?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false)
                || (x.Answer?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false))
            .GroupBy(x => x.Category)
            .Select(g => new FaqGroup { Category = g.Key, FaqItems = g.ToList(), IsExpand = search.Length > 0 })
            .ToList();
        // Set both when the community has no items and when a search matches none.
        NoFaqItemsText = FaqGroups.Count == 0 ? Localization.Resource.NoFaqItems : string.Empty;
    }

    private void CanExecuteCommands(bool value)
    {
        _canExecuteCommands = value;
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
        ((Command)SearchCommand).ChangeCanExecute();
        ((Command)ClearSearchCommand).ChangeCanExecute();
    }
}
