using System.Globalization;

namespace PelraNor.Converters;

/// <summary>Hands a command the tapped item of a list instead of the event arguments.</summary>
public class ItemTappedEventArgsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as ItemTappedEventArgs)?.Item;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
