/*
 * A password field pairs an inner Entry with an image that shows or hides the text. The control
 * becomes the inner entry's binding context, so its bindings resolve against these bindable
 * properties, and the entry's Completed event is forwarded. A shared _isImageTapped flag, plus
 * short delays, tells a focus loss caused by tapping the image apart from a real one, so only a
 * real one masks the text again.
 */
using PelraNor.Helpers;
using Microsoft.Maui.Controls;

namespace PelraNor.Controls;

public partial class PasswordEntry : ContentView
{
    public event EventHandler<EventArgs> Completed;
	/// <summary>
	/// TwoWay by default, so typed text flows back to the bound source.
	/// </summary>
	public static BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(PasswordEntry), default(string), BindingMode.TwoWay);
	public static BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(PasswordEntry), default(string));
    public static BindableProperty ButtonTextProperty = BindableProperty.Create("ButtonText", typeof(string), typeof(PasswordEntry), default(string));
    public static BindableProperty PlaceholderColorProperty = BindableProperty.Create("PlaceholderColor", typeof(Color), typeof(PasswordEntry));
    public static BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(PasswordEntry));

    public string Text
	{
		get
		{
			return (string)GetValue(TextProperty);
		}
		set
		{
			SetValue(TextProperty, value);
		}
	}
	public string Placeholder
	{
		get
		{
			return (string)GetValue(PlaceholderProperty);
		}
		set
		{
			SetValue(PlaceholderProperty, value);
		}
	}
    public string ButtonText
	{
		get
		{
			return (string)GetValue(ButtonTextProperty);
		}
		set
		{
			SetValue(ButtonTextProperty, value);
		}
	}
	public Color PlaceholderColor
	{
		get
		{
			return (Color)GetValue(PlaceholderColorProperty);
		}
		set
		{
			SetValue(PlaceholderColorProperty, value);
		}
	}
	public Color TextColor
	{
		get
		{
			return (Color)GetValue(TextColorProperty);
		}
		set
		{
			SetValue(TextColorProperty, value);
		}
	}

    /// <summary>
    /// The image tap sets this, and the unfocus handler reads it after a delay.
    /// </summary>
    private bool _isImageTapped = false;

	public PasswordEntry()
	{
		InitializeComponent();

        myEntry.BindingContext = this;

		passImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.HidePass.png");

        myEntry.Completed += MyEntry_Completed;
	}

    private void MyEntry_Completed(object sender, EventArgs e)
    {
        Completed?.Invoke(this, e);
    }

    public void SetFocus()
    {
        myEntry.Focus();
    }

    private async void Entry_Focused(object sender, FocusEventArgs e)
    {
        // Once the entry has focus again, clearing the flag makes the next focus loss count as a
        // real one.
        await Task.Delay(50);

        _isImageTapped = false;
    }

    private async void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        // The delay lets an image tap that caused this focus loss set the flag first.
        await Task.Delay(50);

        if (!_isImageTapped)
        {
            if (!myEntry.IsPassword)
                SetIsPassword(true);
        }

        _isImageTapped = false;
    }

    /// <summary>
    /// The icon follows masking: HidePass while masked, ShowPass while visible.
    /// </summary>
    private void SetIsPassword(bool isPass)
    {
        myEntry.IsPassword = isPass;

        if (myEntry.IsPassword)
        {
            passImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.HidePass.png");
        }
        else
        {
            passImage.Source = ImagesCache.GetImageFromResource("PelraNor.Images.ShowPass.png");
        }
    }

    private async void Img_Tapped(object sender, EventArgs e)
    {
        _isImageTapped = true;

        SetIsPassword(!myEntry.IsPassword);

        if (!myEntry.IsFocused)
            myEntry.Focus();

        // Example: a tap at 0 ms takes focus, the unfocus check at 50 ms sees the flag and leaves
        // the text visible, and the flag clears at 200 ms.
        await Task.Delay(200);

        _isImageTapped = false;
    }
}
