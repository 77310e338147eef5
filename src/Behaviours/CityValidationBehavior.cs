/*
 * Hooks the entry's TextChanged on attach and unhooks it on detach; any change that brings in
 * another character is undone by writing the old text back.
 */
namespace PelraNor.Behaviours;

/// <summary>Keeps a city entry to letters, spaces, dots, apostrophes and hyphens.</summary>
public class CityValidationBehavior : Behavior<Entry>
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
        // Empty text passes, since All is true over no characters; the write-back raises
        // TextChanged again, and the old text passes.
        if (e.NewTextValue != null && !e.NewTextValue.All(c => char.IsLetter(c) || " .'-".Contains(c)))
            ((Entry)sender).Text = e.OldTextValue;
    }
}
