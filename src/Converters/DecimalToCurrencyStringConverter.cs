/*
 * Formats any value that Convert.ToDecimal accepts in the en-US currency pattern, whatever the
 * device culture; null gives an empty string.
 */
using System.Globalization;

namespace PelraNor.Converters;

/// <summary>
/// Shows an amount in US dollars, e.g. 1234.5 as "$1,234.50".
/// </summary>
public class DecimalToCurrencyStringConverter : IValueConverter
{
    static readonly CultureInfo _usCulture = new CultureInfo("en-US");

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value == null ? string.Empty : System.Convert.ToDecimal(value).ToString("C", _usCulture);

    /// <summary>
    /// Text that doesn't parse, including null or a non-string, comes back as 0; "$1,234.50" parses
    /// to 1234.50.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        decimal.TryParse(value as string, NumberStyles.Currency, _usCulture, out var amount) ? amount : 0m;
}
