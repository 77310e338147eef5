using System.Globalization;

namespace PelraNor.Converters;

/// <summary>An ItemTapped event's arguments to the tapped item.</summary>
public class ItemTappedEventArgsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as ItemTappedEventArgs)?.Item;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
