/*
 * Both directions return the opposite of a bool; null or any non-bool value gives true.
 */
using System.Globalization;

namespace PelraNor.Converters;

public class BoolToNegateBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
}
