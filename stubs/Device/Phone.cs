// Stand-in for the phone: starts the app as the platform does and takes typed touches.
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Services;

#pragma warning disable CS0618 // ListView is obsolete, but the app's pages use it.

namespace PelraNor.Device;

/// <summary>
/// The phone: its services, its one UI thread, the app and its window. Every command runs on the
/// UI thread and returns once the app is idle again; Render gives the screen as text.
/// </summary>
public sealed class Phone
{
    readonly UiThread _ui;

    public Phone(string dataDir)
    {
        DataDir = Directory.CreateDirectory(dataDir).FullName;
        _ui = new UiThread(Report);
    }

    public string DataDir { get; }
    /// <summary>Where messages go (what would open, errors, commands not understood).</summary>
    public TextWriter Out { get; set; } = Console.Out;
    /// <summary>What the app asked the phone to open (links, mails, maps, calls).</summary>
    public List<string> Opened { get; } = new();
    /// <summary>The file pickers answer with this file; null means the user cancels.</summary>
    public string PickedFile { get; set; }
    public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(10);

    public MauiApp MauiApp { get; private set; }
    public Application App { get; private set; }
    public Window Window { get; private set; }

    /// <summary>Installs the phone's services, then creates the app and its first window.</summary>
    public void Start()
    {
        PhoneServices.Install(this, _ui);
        Launch();
    }

    /// <summary>Closes the app and starts it again, as when the user swipes it away: the phone's data stays.</summary>
    public void Restart()
    {
        Invoke(() =>
        {
            IWindow window = Window;
            window.Deactivated();
            window.Stopped();
            window.Destroying();
            MopupService.Instance.PopAllAsync(false);
        });
        Launch();
    }

    void Launch()
    {
        Invoke(() =>
        {
            MauiApp = MauiProgram.CreateMauiApp();
            var app = MauiApp.Services.GetRequiredService<IApplication>();
            IPlatformApplication.Current = new PlatformApplication(MauiApp.Services, app);
            App = (Application)app;
            var window = app.CreateWindow(new ActivationState(new MauiContext(MauiApp.Services)));
            Window = (Window)window;
            // The platform's window handler: it carries the app's services (animations) to the pages.
            Window.Handler = new WindowHandler(new MauiContext(MauiApp.Services));
            // Android: OnPostCreate -> Created (App.OnStart), OnResume -> Activated (pages appear).
            window.Created();
            window.Activated();
        });
        WaitIdle();
    }

    sealed record PlatformApplication(IServiceProvider Services, IApplication Application) : IPlatformApplication;

    sealed class WindowHandler(IMauiContext context) : IElementHandler
    {
        public IMauiContext MauiContext { get; private set; } = context;
        public IElement VirtualView { get; private set; }
        public object PlatformView => null;
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object args = null) { }
        public void DisconnectHandler() => VirtualView = null;
    }

    /// <summary>Runs func on the UI thread and returns its result; exceptions are rethrown to the caller.</summary>
    public T Invoke<T>(Func<T> func) => _ui.Invoke(func);

    public void Invoke(Action action) => _ui.Invoke(() => { action(); return true; });

    /// <summary>Waits until the UI thread has had nothing to do for a short while.</summary>
    public bool WaitIdle()
    {
        if (_ui.WaitIdle(IdleTimeout))
            return true;
        Say($"(still busy after {IdleTimeout.TotalSeconds:0} s)");
        return false;
    }

    /// <summary>The page on show: the top popup, else the top modal page, else the current page.</summary>
    public Page CurrentPage => Invoke(() => Screen.Current(Window).Page);

    public string Render() => Invoke(() =>
    {
        try
        {
            var (page, where) = Screen.Current(Window);
            return Screen.Render(page, where, Screen.Scan(page));
        }
        catch (Exception e)
        {
            Report(e);
            return "== (the screen could not be read) ==";
        }
    });

    // Commands. Each returns false (and prints why) when it could not be done.

    /// <summary>Taps the first visible button, tappable label or image, or list row whose text contains text.</summary>
    public bool Tap(string text) => Do(() =>
    {
        var spots = Spots();
        var spot = Find(spots.Where(s => s.Kind is SpotKind.Button or SpotKind.Tap or SpotKind.Row), text,
            s => s.Kind == SpotKind.Row ? Screen.RowText(s, spots) : s.Text);
        if (spot == null)
            return Fail($"nothing to tap with \"{text}\"");
        switch (spot.Kind)
        {
            case SpotKind.Button:
                if (!((VisualElement)spot.Element).IsEnabled)
                    return Fail($"\"{spot.Text}\" is disabled");
                var button = (IButtonController)spot.Element;
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
                return true;
            case SpotKind.Tap when spot.Element is Span span:
                foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.Command?.Execute(tap.CommandParameter);
                return true;
            case SpotKind.Tap:
                return SendTapped((View)spot.Element);
            default:
                return TapRow(spot, spots);
        }
    });

    static readonly MethodInfo SendTappedMethod = typeof(TapGestureRecognizer)
        .GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);

    bool SendTapped(View view)
    {
        if (!view.IsEnabled)
            return Fail("that is disabled");
        // SendTapped runs the recognizer's Command, then its Tapped event.
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            SendTappedMethod.Invoke(tap, [view, null]);
        return true;
    }

    bool TapRow(Spot row, List<Spot> spots)
    {
        switch (row.Element)
        {
            case ListView list:
                var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                list.NotifyRowTapped(row.Index, cells[row.Index]);
                return true;
            case ItemsView items:
                // A row whose template root has a tap gesture takes the tap itself.
                var root = spots.FirstOrDefault(s => s.Row == row && s.Kind == SpotKind.Tap)?.Element;
                if (root != null && root.Parent == items)
                    return SendTapped((View)root);
                if (items is not SelectableItemsView { SelectionMode: not SelectionMode.None } selectable)
                    return Fail("that row does not take taps");
                selectable.SelectedItem = row.Item;
                return true;
        }
        return false;
    }

    /// <summary>Types text into the entry or editor whose placeholder matches (Enter is not pressed).</summary>
    public bool Fill(string placeholder, string text) => Do(() =>
    {
        var spot = Find(Spots().Where(s => s.Kind == SpotKind.Input), placeholder, s => s.Text);
        if (spot == null)
            return Fail($"no entry with placeholder \"{placeholder}\"");
        ((InputView)spot.Element).Text = text;
        return true;
    });

    /// <summary>Selects the item in the picker with that title (or the first picker if none has it).</summary>
    public bool Pick(string title, string item) => Do(() =>
    {
        var pickers = Spots().Where(s => s.Kind == SpotKind.Picker).ToList();
        // No title, or no picker with it: the first that holds the item.
        var spot = (title.Length > 0 ? Find(pickers, title, s => s.Text) : null)
            ?? pickers.FirstOrDefault(s => ((Microsoft.Maui.Controls.Picker)s.Element).Items.Any(i => i?.Contains(item, StringComparison.OrdinalIgnoreCase) == true))
            ?? pickers.FirstOrDefault();
        if (spot == null)
            return Fail("no picker on this screen");
        var picker = (Microsoft.Maui.Controls.Picker)spot.Element;
        var items = picker.Items.ToList();
        var index = items.FindIndex(i => string.Equals(i?.Trim(), item, StringComparison.OrdinalIgnoreCase));
        if (index < 0)
            index = items.FindIndex(i => i?.Contains(item, StringComparison.OrdinalIgnoreCase) == true);
        if (index < 0)
            return Fail($"no \"{item}\" in picker \"{picker.Title}\"");
        picker.SelectedIndex = index;
        return true;
    });

    /// <summary>Flips the n-th switch on the screen (1-based).</summary>
    public bool Toggle(int n) => Do(() =>
    {
        if (Nth(SpotKind.Switch, n) is not Switch toggle)
            return Fail($"no switch {n}");
        toggle.IsToggled = !toggle.IsToggled;
        return true;
    });

    /// <summary>Sets the n-th date picker on the screen (1-based).</summary>
    public bool SetDate(int n, DateTime date) => Do(() =>
    {
        if (Nth(SpotKind.Date, n) is not DatePicker picker)
            return Fail($"no date picker {n}");
        picker.Date = date.Date;
        return true;
    });

    Element Nth(SpotKind kind, int n) => Spots().Where(s => s.Kind == kind).ElementAtOrDefault(n - 1)?.Element;

    /// <summary>Opens the flyout menu.</summary>
    public bool Menu() => Do(() =>
    {
        if (Window.Page is not FlyoutPage flyout)
            return Fail("this screen has no menu");
        flyout.IsPresented = true;
        return true;
    });

    /// <summary>Android's back button: closes the top popup, else asks the window's pages.</summary>
    public bool Back() => Do(() =>
    {
        if (MopupService.Instance.PopupStack.Count > 0)
        {
            _ = MopupService.Instance.PopAsync();
            return true;
        }
        // Android's drawer takes back first while it is open.
        if (Window.Navigation.ModalStack.Count == 0 && Window.Page is FlyoutPage { IsPresented: true } flyout)
        {
            flyout.IsPresented = false;
            return true;
        }
        if (((IWindow)Window).BackButtonClicked())
            return true;
        if (Window.Navigation.ModalStack.Count > 0)
        {
            _ = Window.Navigation.PopModalAsync();
            return true;
        }
        Say("(back not handled)");
        return false;
    });

    /// <summary>A deep link opened on the phone.</summary>
    public bool Link(string url) => Do(() =>
    {
        App.SendOnAppLinkRequestReceived(new Uri(url));
        return true;
    });

    /// <summary>The current page's first web view navigates to url (Navigating, then Navigated).</summary>
    public bool Web(string url) => Do(() =>
    {
        var web = (IWebView)Spots().FirstOrDefault(s => s.Kind == SpotKind.Web)?.Element;
        if (web == null)
            return Fail("no web view on this screen");
        if (web.Navigating(WebNavigationEvent.NewPage, url))
        {
            Say("(web: navigation cancelled)");
            return true;
        }
        web.Navigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Success);
        return true;
    });

    /// <summary>The app goes to the background and comes back, as Android reports it.</summary>
    public bool Resume() => Do(() =>
    {
        IWindow window = Window;
        window.Deactivated();
        window.Stopped();
        window.Resumed();
        window.Activated();
        return true;
    });

    /// <summary>Runs one typed command; false when it was quit.</summary>
    public bool Run(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith('#'))
            return true;
        var space = line.IndexOf(' ');
        var verb = (space < 0 ? line : line[..space]).ToLowerInvariant();
        var rest = space < 0 ? "" : line[(space + 1)..].Trim();
        var (left, right) = rest.IndexOf('=') is var eq and >= 0
            ? (rest[..eq].Trim(), rest[(eq + 1)..].Trim())
            : (rest, null);
        switch (verb)
        {
            case "quit": return false;
            case "tap" when rest.Length > 0: Tap(rest); break;
            case "fill" when right != null: Fill(left, right); break;
            case "pick" when right != null: Pick(left, right); break;
            case "toggle" when int.TryParse(rest, out var n): Toggle(n); break;
            case "date" when int.TryParse(left, out var n)
                && DateTime.TryParseExact(right, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date):
                SetDate(n, date);
                break;
            case "menu": Menu(); break;
            case "back": Back(); break;
            case "link" when Uri.TryCreate(rest, UriKind.Absolute, out _): Link(rest); break;
            case "web" when rest.Length > 0: Web(rest); break;
            case "resume": Resume(); break;
            case "file":
                PickedFile = rest.Length == 0 ? null : Path.GetFullPath(rest);
                Say(PickedFile == null ? "(pickers will cancel)" : $"(pickers will answer {PickedFile})");
                break;
            default:
                Say("? commands: tap TEXT | fill PLACEHOLDER = TEXT | pick TITLE = ITEM | toggle N"
                    + " | date N = yyyy-mm-dd | menu | back | link URL | file PATH | web URL | resume | quit");
                break;
        }
        return true;
    }

    /// <summary>Runs a command on the UI thread, reports what app code threw, then waits for idle.</summary>
    bool Do(Func<bool> command)
    {
        var done = _ui.Invoke(() =>
        {
            try { return command(); }
            catch (Exception e) { Report(e); return false; }
        });
        WaitIdle();
        _ui.Invoke(() =>
        {
            try { LayOut(); }
            catch (Exception e) { Report(e); }
            return true;
        });
        WaitIdle();
        return done;
    }

    /// <summary>The screen's size, in device-independent units (a portrait phone).</summary>
    public Size ScreenSize { get; set; } = new(412, 915);

    /// <summary>Lays the page on show out on the screen, as the platform does before it draws.</summary>
    void LayOut()
    {
        IView page = Screen.Current(Window).Page;
        page?.Measure(ScreenSize.Width, ScreenSize.Height);
        page?.Arrange(new Rect(Point.Zero, ScreenSize));
    }

    List<Spot> Spots() => Screen.Scan(Screen.Current(Window).Page);

    static Spot Find(IEnumerable<Spot> spots, string text, Func<Spot, string> textOf)
    {
        var list = spots.ToList();
        // "TEXT #N": the N-th of those whose text contains TEXT.
        var nth = System.Text.RegularExpressions.Regex.Match(text, @"^(.+) #(\d+)$");
        if (nth.Success)
            return list.Where(s => textOf(s)?.Contains(nth.Groups[1].Value, StringComparison.OrdinalIgnoreCase) == true)
                .ElementAtOrDefault(int.Parse(nth.Groups[2].Value) - 1);
        return list.FirstOrDefault(s => string.Equals(textOf(s)?.Trim(), text, StringComparison.OrdinalIgnoreCase))
            ?? list.FirstOrDefault(s => textOf(s)?.Contains(text, StringComparison.OrdinalIgnoreCase) == true);
    }

    bool Fail(string message)
    {
        Say("(" + message + ")");
        return false;
    }

    void Say(string message) => Out.WriteLine(message);

    internal void NoteOpened(string what)
    {
        lock (Opened)
            Opened.Add(what);
        Say("(would open: " + what + ")");
    }

    void Report(Exception e)
    {
        while (e is TargetInvocationException or AggregateException && e.InnerException != null)
            e = e.InnerException;
        Say($"! {e.GetType().Name}: {e.Message}");
        foreach (var frame in (e.StackTrace ?? "").Split('\n').Take(6))
            Say("!   " + frame.Trim());
    }
}
