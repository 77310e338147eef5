using System.Text.RegularExpressions;

namespace PelraNor.Behaviours;

/// <summary>
/// Lets an entry take only what a phone number is written with: digits, spaces, "+", "(", ")"
/// and "-". Any other typed character is undone.
/// </summary>
public class PhoneNumberValidatorBehavior : Behavior<Entry>
{
    protected override void OnAttachedTo(Entry entry)
    {
        entry.TextChanged += OnTextChanged;
        base.OnAttachedTo(entry);
    }

    protected override void OnDetachingFrom(Entry entry)
    {
        entry.TextChanged -= OnTextChanged;
        base.OnDetachingFrom(entry);
    }

    static void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.NewTextValue) && !Regex.IsMatch(e.NewTextValue, @"^[0-9 +()\-]*$"))
            ((Entry)sender).Text = e.OldTextValue;
    }
}
