/*
 * Puts the page content in an inner ContentView and stacks a busy grid over it in one outer Grid.
 * The grid's visibility binds to IsBusy on the binding context it inherits from the page.
 */
namespace PelraNor.Controls;

/// <summary>
/// Wraps a page's content and lays a busy overlay over it while the page's view model IsBusy.
/// </summary>
[ContentProperty(nameof(ActivityIndicatorContent))]
public class ActivityIndicator : ContentView
{
    public static readonly BindableProperty ActivityIndicatorContentProperty =
        BindableProperty.Create(nameof(ActivityIndicatorContent), typeof(View), typeof(ActivityIndicator), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ActivityIndicator)bindable)._content.Content = (View)newValue);

    readonly ContentView _content = new ContentView();

    public View ActivityIndicatorContent
    {
        get => (View)GetValue(ActivityIndicatorContentProperty);
        set => SetValue(ActivityIndicatorContentProperty, value);
    }

    public ActivityIndicator()
    {
        var overlay = new Grid
        {
            Children =
            {
                new Microsoft.Maui.Controls.ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }
            }
        };
        // Looked up as a dynamic resource, so the colour follows whatever the merged dictionaries
        // hold under that key.
        overlay.SetDynamicResource(BackgroundColorProperty, "PreloaderBackgroundColor");
        // FallbackValue false keeps the overlay hidden when the binding context has no IsBusy.
        overlay.SetBinding(IsVisibleProperty, new Binding("IsBusy") { FallbackValue = false });
        // Later children draw on top, so the overlay covers the content.
        Content = new Grid { Children = { _content, overlay } };
    }
}
