/*
 * Wraps a picker whose taps go one of two ways. When the stored user id is -100, a tap opens a
 * popup autocomplete page over the shared community list, and the chosen community is written back
 * as the picker's selected item. Otherwise a tap refocuses the native picker on the main thread.
 * The arrow image is sized to the picker's height once layout gives it one. The entry subclasses
 * re-raise the base Completed event through their own event, and the editor grows with its text.
 */
using PelraNor.Data;
using PelraNor.Helpers;
using PelraNor.Models;
using PelraNor.Views;
using Mopups.Services;

namespace PelraNor.Controls;

public partial class CommunityPicker : ContentView
{
    Color _defaultBackground;
    Color _defaultTextColor;
    bool IsEmployeeMode = false;

    public CommunityPicker()
    {
        InitializeComponent();
        // On iOS the picker commits its selection only when the user finishes, not while the wheel
        // is still scrolling.
        Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(Picker.On<Microsoft.Maui.Controls.PlatformConfiguration.iOS>(), Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
        // The mode is read once at construction, so later changes to the stored id do not switch
        // an existing control.
        IsEmployeeMode = PropertiesManager.GetValue<long>("UserId") == -100;
        _defaultBackground = Picker.BackgroundColor;
        _defaultTextColor = Picker.TextColor;

    }

    async void SetArrowImage()
    {
        await Task.Delay(200);
        Image.Source = ImagesCache.PickerArrowImage;
    }

    private void Image_Tapped(object sender, TappedEventArgs e)
    {
        if (IsEmployeeMode)
            SelectCommunity();
        else
            DeviceHelper.RunOnMainThread(() =>
            {
                // Calling Unfocus before Focus means a focus change happens even if the picker was
                // already focused.
                Picker.Unfocus();
                Picker.Focus();
            });
    }

    private async void Picker_SizeChanged(object sender, EventArgs e)
    {
        // SizeChanged can fire before the picker has a real height, so the image is sized only
        // once the height is positive. For example, a picker 40 high gives a 40 by 40 arrow, which
        // is then made visible.
        if (Picker.Height > 0)
        {

            await Task.Delay(50);
            Image.HeightRequest = Picker.Height;
            Image.WidthRequest = Image.HeightRequest;
            Image.Opacity = 1;
        }
    }

	private void CommunityGrid_Tapped(object sender, TappedEventArgs e)
    {
        if (IsEmployeeMode)
            SelectCommunity();
        else
            DeviceHelper.RunOnMainThread(() =>
            {
                Picker.Unfocus();
                Picker.Focus();
            });
    }

    async void SelectCommunity()
    {
        // The popup receives SetSelectedCommunity as its callback for handing back the chosen
        // community.
        await MopupService.Instance.PushAsync(new SelectCommunityAutocomletePage(CommunityListHelpers.Communities, SetSelectedCommunity));
    }

    void SetSelectedCommunity(Community comm)
    {
        // Setting the bindable property directly updates bindings on SelectedItem just as a normal
        // pick would.
        Picker.SetValue(Picker.SelectedItemProperty, comm);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
    }
}

public class EntryWithDone : Entry
{
    public EntryWithDone()
    {
        // Enter on the keyboard completes the entry like the Done button.
        base.Completed += (sender, e) => InvokeCompleted();
    }

    public string ButtonText
    {
        get { return (string)GetValue(ButtonTextProperty); }
        set { SetValue(ButtonTextProperty, value); }
    }

    public static readonly BindableProperty ButtonTextProperty =
        BindableProperty.Create(nameof(ButtonTextProperty), typeof(string), typeof(EntryWithDone), default(string));
    /// <summary>
    /// The new keyword hides Entry.Completed, so subscribers to this type receive events raised by
    /// InvokeCompleted, with null event args.
    /// </summary>
    public new event EventHandler<EventArgs> Completed;
    /// <summary>
    /// The constructor routes every base Completed here, and it raises only when something is
    /// subscribed.
    /// </summary>
    public void InvokeCompleted()
    {
        if (Completed != null)
            Completed(this, null);
    }
}

public class EntryWithDoneForMasked : Entry
{
    public EntryWithDoneForMasked()
    {
        // Enter on the keyboard completes the entry like the Done button.
        base.Completed += (sender, e) => InvokeCompleted();
    }

    public string ButtonText
    {
        get { return (string)GetValue(ButtonTextProperty); }
        set { SetValue(ButtonTextProperty, value); }
    }

    public static readonly BindableProperty ButtonTextProperty =
        BindableProperty.Create(nameof(ButtonTextProperty), typeof(string), typeof(EntryWithDone), default(string));
    /// <summary>
    /// This hides the base event in the same way as EntryWithDone, and the constructor forwards
    /// base completions into it.
    /// </summary>
    public new event EventHandler<EventArgs> Completed;
    public void InvokeCompleted()
    {
        if (Completed != null)
            Completed(this, null);
    }
}

public class ExpandableEditor : Editor
{
    public ExpandableEditor()
    {
        AutoSize = EditorAutoSizeOption.TextChanges;
        // if you want the height to be adjusted after every text change (inc. deleting).
    }

    public string ButtonText
    {
        get { return (string)GetValue(ButtonTextProperty); }
        set { SetValue(ButtonTextProperty, value); }
    }

    public static readonly BindableProperty ButtonTextProperty =
        BindableProperty.Create(nameof(ButtonTextProperty), typeof(string), typeof(ExpandableEditor), default(string));
}
