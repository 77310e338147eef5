/*
 * Runs the board dashboard for the selected community. After a feature refresh, a non-homeowner
 * role loads the four summary figures into BoardVueInfo, while a homeowner is sent to the landing
 * page with the back stack cleared. The tile font size is recalculated whenever the figures or the
 * tile width change, so the order in which they arrive does not matter. Each detail command
 * fetches one list through LoadDetails, colours its rows and pushes a detail page that binds to
 * this same instance. The four page buttons pass a tag to MenuViewModel.Open.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using Newtonsoft.Json;
using PelraNor.Converters;
using PelraNor.Data;
using PelraNor.Enums;
using PelraNor.Helpers;
using PelraNor.Localization;
using PelraNor.Models;
using PelraNor.Views;

namespace PelraNor.ViewModels;

/// <summary>
/// The board dashboard: the four figures of the selected community, their detail lists (shown on
/// OperationDetailPage and ARBalanceAndPrepaidsPage with this same view model) and the buttons to
/// the other board pages.
/// </summary>
public class BoardVueViewModel : BaseViewModel
{
    private ObservableCollection<Community> _communities;
    private Community _selectedCommunity;
    private BoardVueInfo _boardVueInfo;
    /// <summary>
    /// Zero until a view reports its width; UpdateFontSize does nothing until the value is
    /// positive.
    /// </summary>
    private double _boardVueDataBlockSize;
    /// <summary>
    /// 22 is both the starting size and the cap that UpdateFontSize applies.
    /// </summary>
    private double _boardVueDataFontSize = 22;
    private string _title;
    private bool _titleIsVisible;
    private bool _dashBoardIsVisible;
    private string _detailsTitle;
    private List<OperationDetail> _operationDetailList;
    private List<ARBalanceAndPrepaids> _arBalanceAndPrepaidsDetailList;

    public ICommand AssociationDocumentsCommand { get; protected set; }
    public ICommand BoardDocumentsCommand { get; protected set; }
    public ICommand BoardTasksCommand { get; protected set; }
    public ICommand RecordArchiveCommand { get; protected set; }
    public ICommand OperatingDetailInfoCommand { get; protected set; }
    public ICommand ReserveDetailInfoCommand { get; protected set; }
    public ICommand YearToDateNetDetailInfoCommand { get; protected set; }
    public ICommand OpenARBalanceDetailInfoCommand { get; protected set; }

    public BoardVueViewModel()
    {
        AssociationDocumentsCommand = new Command(() => Open("AssociationDocs"), () => _canExecuteCommands);
        BoardDocumentsCommand = new Command(() => Open("BoardDocuments"), () => _canExecuteCommands);
        BoardTasksCommand = new Command(() => Open("BoardTasks"), () => _canExecuteCommands);
        RecordArchiveCommand = new Command(() => Open("RecordArchive"), () => _canExecuteCommands);
        OperatingDetailInfoCommand = new Command(() => ShowOperationDetails("operating", Resource.Operating), () => _canExecuteCommands);
        ReserveDetailInfoCommand = new Command(() => ShowOperationDetails("reserve", Resource.Reserve), () => _canExecuteCommands);
        YearToDateNetDetailInfoCommand = new Command(() => ShowOperationDetails("ytd", Resource.YearToDateNet), () => _canExecuteCommands);
        OpenARBalanceDetailInfoCommand = new Command(ShowARBalanceDetails, () => _canExecuteCommands);

        Communities = new ObservableCollection<Community>(CommunityListHelpers.Communities);
        // Reuses the community last stored under "Community" if it is still in the list, otherwise
        // takes the first one; this assumes at least one entry.
        SelectedCommunity = Communities.FirstOrDefault(x => x.Id == PropertiesManager.GetValue<Community>("Community")?.Id) ?? Communities[0];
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
            // A null value is ignored, so the stored community and the figures stay as they are.
            if (value != null && _selectedCommunity != value)
            {
                SetProperty(ref _selectedCommunity, value);
                OnPropertyChanged(nameof(Community));
                PropertiesManager.SetValue("Community", value);
                PropertiesManager.SetValue("Role", value.Role);
                CheckFeatureAvailable();
            }
        }
    }

    public string Community => SelectedCommunity?.Name;

    public bool ArrowIsVisible => Communities.Count > 1;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public bool TitleIsVisible
    {
        get => _titleIsVisible;
        set => SetProperty(ref _titleIsVisible, value);
    }

    public bool DashBoardIsVisible
    {
        get => _dashBoardIsVisible;
        set => SetProperty(ref _dashBoardIsVisible, value);
    }

    public BoardVueInfo BoardVueInfo
    {
        get => _boardVueInfo;
        set
        {
            SetProperty(ref _boardVueInfo, value);
            // Runs even when SetProperty found no change; with null figures it returns early and
            // the last size stays.
            UpdateFontSize();
        }
    }

    /// <summary>
    /// The width of one tile, written by the info views when they are laid out.
    /// </summary>
    public double BoardVueDataBlockSize
    {
        get => _boardVueDataBlockSize;
        set
        {
            // Stored without a change notice; its only effect is the recalculated font size.
            _boardVueDataBlockSize = value;
            UpdateFontSize();
        }
    }

    public double BoardVueDataFontSize
    {
        get => _boardVueDataFontSize;
        set => SetProperty(ref _boardVueDataFontSize, value);
    }

    public string DetailsTitle
    {
        get => _detailsTitle;
        set => SetProperty(ref _detailsTitle, value);
    }

    public List<OperationDetail> OperationDetailList
    {
        get => _operationDetailList;
        set => SetProperty(ref _operationDetailList, value);
    }

    public List<ARBalanceAndPrepaids> ARBalanceAndPrepaidsDetailList
    {
        get => _arBalanceAndPrepaidsDetailList;
        set => SetProperty(ref _arBalanceAndPrepaidsDetailList, value);
    }

    /// <summary>
    /// The largest font (22 at most) at which the longest of the four figures fits in a tile; a
    /// character takes about 0.6 of the font size.
    /// </summary>
    private void UpdateFontSize()
    {
        if (BoardVueInfo == null || BoardVueDataBlockSize <= 0) return;

        var converter = new DecimalToCurrencyStringConverter();
        // Each figure is measured after DecimalToCurrencyStringConverter formats it, so symbols
        // and separators count toward the length.
        var longest = new[] { BoardVueInfo.Operating, BoardVueInfo.Reserve, BoardVueInfo.YearToDateNet, BoardVueInfo.OpenARBalance }
            .Max(x => ((string)converter.Convert(x, typeof(string), null, null)).Length);
        // A 132-wide tile with a longest text of 10 characters gives 132 / (10 × 0.6) = 22; at 11
        // characters it gives 20. Math.Max prevents division by zero for an empty text.
        BoardVueDataFontSize = Math.Min(22, BoardVueDataBlockSize / (Math.Max(longest, 1) * 0.6));
    }

    private async void CheckFeatureAvailable()
    {
        CanExecuteCommands(false);
        IsBusy = true;
        await CommunityFeaturesHelper.FeaturesData.UpdateFeaturesForCommunity(_selectedCommunity);
        IsBusy = false;
        CanExecuteCommands(true);

        // A homeowner role leaves the dashboard for the landing page and clears the back stack.
        if (SelectedCommunity.Role == Roles.Homeowner)
        {
            NavigationManager.NavigateTo(new NavigationPage(new LandingPage()));
            NavigationManager.ClearNavigationStack();
        }
        else
        {
            await LoadBoardVueInfo();
        }
    }

    private async Task LoadBoardVueInfo()
    {
        // When offline, the previous figures and visibility stay as they are.
        if (!Conn) return;

        CanExecuteCommands(false);
        IsBusy = true;

        BoardVueInfo info = null;
        try
        {
            var response = await new RestManager().GetBoardVueInfo(SelectedCommunity);
            if (response.StatusCode == HttpStatusCode.OK)
                info = JsonConvert.DeserializeObject<BoardVueInfo>(await response.Content.ReadAsStringAsync());
        }
        catch
        {
        }

        // A failed load sets BoardVueInfo to null, which hides the dashboard and shows the
        // unavailable text instead.
        BoardVueInfo = info;
        DashBoardIsVisible = info != null;
        Title = info != null ? string.Empty : "Financial information is not available for this community.";
        TitleIsVisible = info == null;

        IsBusy = false;
        CanExecuteCommands(true);
    }

    private async void ShowOperationDetails(string kind, string title)
    {
        // kind becomes the last part of the path, for example "figures/ytd" for year-to-date net.
        var details = await LoadDetails<OperationDetail>("figures/" + kind);
        // null means LoadDetails has already handled the failure, so no page opens.
        if (details == null) return;

        var number = 0;
        // Rows alternate counting from 1: the first row is white, the second gray.
        foreach (var detail in details)
            detail.BackgroundColor = ++number % 2 == 0 ? ColorsHelper.ListGrayBackColor : ColorsHelper.ListWhiteBackColor;

        DetailsTitle = title;
        OperationDetailList = details;
        // The detail page receives this same instance, so it reads the DetailsTitle and list
        // assigned just above.
        await NavigationManager.NavigateTo(new NavigationPage(new OperationDetailPage(this)));
    }

    private async void ShowARBalanceDetails()
    {
        var details = await LoadDetails<ARBalanceAndPrepaids>("figures/openar");
        if (details == null) return;

        var number = 0;
        foreach (var detail in details)
            detail.BackgroundColor = ++number % 2 == 0 ? ColorsHelper.ListGrayBackColor : ColorsHelper.ListWhiteBackColor;

        DetailsTitle = Resource.OpenAR;
        ARBalanceAndPrepaidsDetailList = details;
        await NavigationManager.NavigateTo(new NavigationPage(new ARBalanceAndPrepaidsPage(this)));
    }

    /// <summary>
    /// A detail list of the selected community, or null (after an alert) when it cannot be had.
    /// </summary>
    private async Task<List<T>> LoadDetails<T>(string path)
    {
        // When offline, returns null without an alert, so the caller also stays silent.
        if (!Conn) return null;

        CanExecuteCommands(false);
        IsBusy = true;

        List<T> details = null;
        try
        {
            var response = await new RestManager().GetBoardVueDetails(SelectedCommunity, path);
            // A non-200 status, an exception or a JSON null body leaves details null, which
            // triggers the alert.
            if (response.StatusCode == HttpStatusCode.OK)
                details = JsonConvert.DeserializeObject<List<T>>(await response.Content.ReadAsStringAsync());
        }
        catch
        {
        }

        IsBusy = false;
        CanExecuteCommands(true);

        if (details == null)
            await AlertMessageHelper.ShowAlert("", "Server communication error occurred. Please try again later.", Resource.OK);
        return details;
    }

    private void Open(string tag)
    {
        // Only Tag is filled in; MenuViewModel.Open uses it to choose the page to open.
        MenuViewModel.Open(new QuickAccessItemData { Tag = tag });
    }

    private void CanExecuteCommands(bool value)
    {
        // Sets the shared flag and refreshes every dashboard command and both header commands, so
        // no button works while a request runs.
        _canExecuteCommands = value;
        ((Command)AssociationDocumentsCommand).ChangeCanExecute();
        ((Command)BoardDocumentsCommand).ChangeCanExecute();
        ((Command)BoardTasksCommand).ChangeCanExecute();
        ((Command)RecordArchiveCommand).ChangeCanExecute();
        ((Command)OperatingDetailInfoCommand).ChangeCanExecute();
        ((Command)ReserveDetailInfoCommand).ChangeCanExecute();
        ((Command)YearToDateNetDetailInfoCommand).ChangeCanExecute();
        ((Command)OpenARBalanceDetailInfoCommand).ChangeCanExecute();
        ((Command)ShowMenuCommand).ChangeCanExecute();
        ((Command)BackCommand).ChangeCanExecute();
    }
}
