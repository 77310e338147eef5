/*
 * Reverts any edit that breaks the amount's shape, splitting on the current culture's decimal
 * separator rather than a fixed dot.
 */
using System.Globalization;

namespace PelraNor.Behaviours;

/// <summary>Keeps an amount entry to digits (after an optional "$") with at most two after the decimal separator.</summary>
public class EntryWithDigitLimitationAfterPoint : Behavior<Entry>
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
        if (string.IsNullOrEmpty(e.NewTextValue))
            return;
        // For example, "$12.345" with a dot separator becomes the parts "12" and "345".
        var parts = e.NewTextValue.TrimStart('$').Split(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
        // && binds tighter than ||, so the length test only applies to the part after a separator:
        // "12.345" reverts, "12.34" passes, and a second separator or any non-digit also reverts.
        if (parts.Length > 2 || parts[^1].Length > 2 && parts.Length == 2 || !parts.All(p => p.All(char.IsDigit)))
            ((Entry)sender).Text = e.OldTextValue;
    }
}
