using System.Globalization;

namespace PelraNor.Converters;

/// <summary>
/// Shows a ten-digit phone number as "(512) 555-0100"; anything else is shown as it is.
/// </summary>
public class PhoneStringToFormatConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var digits = new string((value as string ?? "").Where(char.IsDigit).ToArray());
        return digits.Length == 10 ? $"({digits[..3]}) {digits[3..6]}-{digits[6..]}" : value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
}
