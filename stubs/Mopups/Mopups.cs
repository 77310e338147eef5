// Stand-in for the Mopups package (popup pages over the app), which no registry here serves.
// Popups are kept in a stack; the host (stubs/Device) shows the top one above the app's pages.
using Mopups.Pages;

namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Mopups.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page)
        {
            Page = page;
        }

        public PopupPage Page { get; }
    }
}

namespace Mopups.Services
{
    public class MopupService
    {
        public static MopupService Instance { get; } = new MopupService();

        readonly List<PopupPage> _stack = new();

        public IReadOnlyList<PopupPage> PopupStack => _stack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            // A popup is not in the window's tree, so it takes the app's resources through its parent.
            page.Parent ??= Application.Current;
            _stack.Add(page);
            return Task.CompletedTask;
        }

        /// <summary>Raised after a popup left the stack.</summary>
        public event EventHandler<Mopups.Events.PopupNavigationEventArgs> Popped;

        public Task PopAsync(bool animate = true)
        {
            if (_stack.Count > 0)
                RemovePageAsync(_stack[^1], animate);
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            while (_stack.Count > 0)
                RemovePageAsync(_stack[^1], animate);
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (_stack.Remove(page))
                Popped?.Invoke(this, new Mopups.Events.PopupNavigationEventArgs(page));
            return Task.CompletedTask;
        }
    }
}
