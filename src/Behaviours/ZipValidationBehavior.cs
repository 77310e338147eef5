namespace PelraNor.Behaviours;

/// <summary>Keeps a zip entry to at most 10 letters, digits, spaces and hyphens (US and Canadian codes).</summary>
public class ZipValidationBehavior : Behavior<Entry>
{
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

    static void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (e.NewTextValue != null && (e.NewTextValue.Length > 10 || !e.NewTextValue.All(c => char.IsLetterOrDigit(c) || c == ' ' || c == '-')))
            ((Entry)sender).Text = e.OldTextValue;
    }
}
