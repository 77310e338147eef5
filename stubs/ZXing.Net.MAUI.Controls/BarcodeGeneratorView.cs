// Stand-in for the ZXing.Net.MAUI.Controls package, which no registry here serves: the barcode view
// the membership card page uses. The served ZXing.Net package does the encoding.
using ZXing.Common;

namespace ZXing.Net.Maui
{
    public enum BarcodeFormat
    {
        Code39
    }
}

namespace ZXing.Net.Maui.Controls
{
    /// <summary>
    /// Shows Value encoded in Format. With no screen to draw on, the bars are a line of text:
    /// one character a module, "█" for a bar and a space for a gap.
    /// </summary>
    public class BarcodeGeneratorView : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(string), typeof(BarcodeGeneratorView), propertyChanged: Redraw);
        public static readonly BindableProperty FormatProperty = BindableProperty.Create(nameof(Format), typeof(BarcodeFormat), typeof(BarcodeGeneratorView), BarcodeFormat.Code39);
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(BarcodeGeneratorView), Colors.Black);

        public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public BarcodeFormat Format { get => (BarcodeFormat)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color ForegroundColor { get => (Color)GetValue(ForegroundColorProperty); set => SetValue(ForegroundColorProperty, value); }

        static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (BarcodeGeneratorView)bindable;
            if (string.IsNullOrEmpty(view.Value))
            {
                view.Content = null;
                return;
            }
            // Code39 is the one format the app asks for.
            BitMatrix matrix = new MultiFormatWriter().encode(view.Value, ZXing.BarcodeFormat.CODE_39, 0, 1);
            var bars = new char[matrix.Width];
            for (int x = 0; x < matrix.Width; x++)
                bars[x] = matrix[x, 0] ? '█' : ' ';
            view.Content = new Label { Text = new string(bars), TextColor = view.ForegroundColor };
        }
    }
}
