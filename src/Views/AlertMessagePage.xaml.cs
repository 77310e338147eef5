/*
 * Builds a popup with an optional title, a plain or formatted message and one or two buttons. Each
 * public constructor lets the private one load the layout, set the title and button texts and
 * store the actions, and then fills in the message. The click handlers await the popup's removal
 * from the Mopups stack before running the action, so an action that opens another popup runs
 * after this one is gone.
 */
using Mopups.Pages;
using Mopups.Services;

namespace PelraNor.Views;

/// <summary>
/// A title, a message and one or two buttons; a button closes the popup, then runs its action if any.
/// </summary>
public partial class AlertMessagePage : PopupPage
{
    readonly Action _acceptAction;
    readonly Action _cancelAction;

    public AlertMessagePage(string message, string title, string button) : this(title, button, null, null, null)
    {
        MessageLabel.Text = message;
    }

    public AlertMessagePage(FormattedString message, string title, string button) : this(title, button, null, null, null)
    {
        MessageLabel.FormattedText = message;
    }

    public AlertMessagePage(string message, string title, string button, Action action) : this(title, button, null, action, null)
    {
        MessageLabel.Text = message;
    }

    public AlertMessagePage(string message, string title, string accept, string cancel, Action acceptAction, Action cancelAction) : this(title, accept, cancel, acceptAction, cancelAction)
    {
        MessageLabel.Text = message;
    }

    AlertMessagePage(string title, string accept, string cancel, Action acceptAction, Action cancelAction)
    {
        InitializeComponent();
        TitleLabel.Text = title;
        // A null or empty title hides the title label instead of leaving a blank row.
        TitleLabel.IsVisible = !string.IsNullOrEmpty(title);
        AcceptButton.Text = accept;
        _acceptAction = acceptAction;
        _cancelAction = cancelAction;

        // Only null hides the cancel button; an empty string still shows it, with no text.
        if (cancel == null)
        {
            CancelButton.IsVisible = false;
            Grid.SetColumnSpan(AcceptButton, 2);
        }
        else
        {
            CancelButton.Text = cancel;
        }
    }

    private async void AcceptButton_Clicked(object sender, EventArgs e)
    {
        await MopupService.Instance.RemovePageAsync(this);
        _acceptAction?.Invoke();
    }

    private async void CancelButton_Clicked(object sender, EventArgs e)
    {
        await MopupService.Instance.RemovePageAsync(this);
        _cancelAction?.Invoke();
    }
}
