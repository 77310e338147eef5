namespace PelraNor.Controls;

/// <summary>
/// A date picker whose date may be empty: NullableDate follows the picked date and a null clears it.
/// </summary>
public class NullableDatePicker : DatePicker
{
    public static readonly BindableProperty NullableDateProperty = BindableProperty.Create(nameof(NullableDate), typeof(DateTime?),
        typeof(NullableDatePicker), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((NullableDatePicker)b).Date = (DateTime?)n);

    public DateTime? NullableDate
    {
        get => (DateTime?)GetValue(NullableDateProperty);
        set => SetValue(NullableDateProperty, value);
    }

    public NullableDatePicker()
    {
        Date = null;
        DateSelected += (s, e) => NullableDate = e.NewDate;
    }
}
