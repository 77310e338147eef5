using PelraNor.Views;

namespace PelraNor.Data;

/// <summary>
/// MainPage is a FlyoutPage whose Detail is the current screen, a NavigationPage; opening a screen
/// keeps the previous Detail in a history, and opening the landing page starts the history anew.
/// </summary>
public static class NavigationManager
{
    static readonly Stack<Page> _history = new();

    /// <summary>
    /// A page that subscribes takes over the hardware back key while HasCustomBackLogic is set.
    /// </summary>
    public static event EventHandler CustomBackKeyLogicNeeded;

    public static bool HasCustomBackLogic { get; set; }

    /// <summary>The back key: true when a page with its own back logic took it.</summary>
    public static bool OnBackKeyPressed()
    {
        if (!HasCustomBackLogic)
            return false;
        CustomBackKeyLogicNeeded?.Invoke(null, EventArgs.Empty);
        return true;
    }

    static FlyoutPage MasterPage => Application.Current?.MainPage as FlyoutPage;

    public static Task NavigateTo(Page page)
    {
        var master = MasterPage;
        if (master == null)
            return Task.CompletedTask;

        if (IsLanding(page))
            _history.Clear();
        else
            _history.Push(master.Detail);

        master.Detail = page;
        master.IsPresented = false;
        return Task.CompletedTask;
    }

    public static Task NavigateBack()
    {
        var master = MasterPage;
        if (master != null && _history.Count > 0)
        {
            master.Detail = _history.Pop();
            master.IsPresented = false;
        }
        return Task.CompletedTask;
    }

    /// <summary>The back key once the screen has nothing left to close: the previous screen, if any.</summary>
    public static bool NavigateBackInHistory()
    {
        if (_history.Count == 0)
            return false;
        NavigateBack();
        return true;
    }

    public static void ClearNavigationStack()
    {
        _history.Clear();
    }

    public static void GoToExistingLandingPage()
    {
        var landing = _history.FirstOrDefault(IsLanding);
        if (landing != null)
        {
            NavigateTo(landing);
        }
        else if (MasterPage != null && !IsLanding(MasterPage.Detail))
        {
            NavigateTo(new NavigationPage(new LandingPage()));
        }
    }

    /// <summary>
    /// The pages of the current screen, then those of the screens in the history, newest first.
    /// </summary>
    public static IReadOnlyList<Page> GetCurrentNavStack()
    {
        var master = MasterPage;
        if (master == null)
            return new List<Page>();

        return new[] { master.Detail }.Concat(_history).SelectMany(Pages).ToList();
    }

    static IEnumerable<Page> Pages(Page page) =>
        page is NavigationPage nav ? nav.Navigation.NavigationStack : new[] { page };

    static bool IsLanding(Page page) => Pages(page).Any(p => p is LandingPage);
}
