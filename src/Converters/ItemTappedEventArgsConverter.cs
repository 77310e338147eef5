using System.Globalization;

namespace PelraNor.Converters;

/// <summary>The tapped row's item, for commands run by a list's ItemTapped event.</summary>
public class ItemTappedEventArgsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as ItemTappedEventArgs)?.Item;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
