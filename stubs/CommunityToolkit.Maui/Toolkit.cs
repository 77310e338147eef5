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
    /// <summary>A header that shows or hides its content; the pages that use it bring its members.</summary>
    public class Expander : ContentView
    {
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
