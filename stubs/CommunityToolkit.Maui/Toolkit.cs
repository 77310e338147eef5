// Stand-in for the CommunityToolkit.Maui package, which no registry here serves: only the types
// the app's XAML and usings name.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>Marks an entry as holding an e-mail address; nothing in the app reads its state.</summary>
    public class EmailValidationBehavior : Behavior<Entry>
    {
    }

    /// <summary>
    /// Keeps an entry's text in the shape of Mask: each X takes the next typed character, and the
    /// mask's other characters are put in between, e.g. "5125550100" becomes "512-555-0100".
    /// </summary>
    public class MaskedBehavior : Behavior<Entry>
    {
        public static readonly BindableProperty MaskProperty = BindableProperty.Create(nameof(Mask), typeof(string), typeof(MaskedBehavior));

        public string Mask { get => (string)GetValue(MaskProperty); set => SetValue(MaskProperty, value); }

        protected override void OnAttachedTo(Entry entry)
        {
            base.OnAttachedTo(entry);
            entry.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            if (string.IsNullOrEmpty(Mask) || string.IsNullOrEmpty(e.NewTextValue))
                return;

            var typed = new string(e.NewTextValue.Where(c => !Mask.Contains(c) || c == 'X').ToArray());
            var result = new System.Text.StringBuilder();
            var next = 0;
            foreach (var m in Mask)
            {
                if (next >= typed.Length)
                    break;
                result.Append(m == 'X' ? typed[next++] : m);
            }
            if (entry.Text != result.ToString())
                entry.Text = result.ToString();
        }
    }
}

namespace CommunityToolkit.Maui.Views
{
    /// <summary>A header that shows or hides its content: a tap on the header flips IsExpanded.</summary>
    public class Expander : ContentView
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b)._header.Content = (View)n);

        public static new readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b)._body.Content = (View)n);

        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b)._body.IsVisible = (bool)n);

        readonly ContentView _header = new ContentView();
        readonly ContentView _body = new ContentView { IsVisible = false };

        public Expander()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => IsExpanded = !IsExpanded;
            _header.GestureRecognizers.Add(tap);
            base.Content = new VerticalStackLayout { Children = { _header, _body } };
        }

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        public new View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
    }
}

// Imported by the app's view models, which use nothing from them.
namespace CommunityToolkit.Maui.Alerts
{
    internal static class Namespace
    {
    }
}

namespace CommunityToolkit.Maui.Core
{
    internal static class Namespace
    {
    }
}
