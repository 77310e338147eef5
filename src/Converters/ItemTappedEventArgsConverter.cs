using System.Globalization;

namespace PelraNor.Converters;

/// <summary>
/// Gives a list's tapped item from its ItemTapped event arguments.
/// </summary>
public class ItemTappedEventArgsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (value as ItemTappedEventArgs)?.Item;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
