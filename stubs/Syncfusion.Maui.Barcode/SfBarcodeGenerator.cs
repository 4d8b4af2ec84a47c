// Stand-in for the barcode generator control (the vendor's package is not served here): the
// members the detail card's XAML sets. It draws its Value as a QR code into an Image, in its
// ForegroundColor on its BackgroundColor; the QR work is done by the QRCoder package.
using Microsoft.Maui.Graphics;
using QRCoder;

namespace Syncfusion.Maui.Barcode
{
    /// <summary>
    /// The QR code symbology, set as the generator's Symbology.
    /// </summary>
    public class QRCode
    {
    }

    public class SfBarcodeGenerator : ContentView
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(string), typeof(SfBarcodeGenerator), propertyChanged: Redraw);

        public static readonly BindableProperty SymbologyProperty =
            BindableProperty.Create(nameof(Symbology), typeof(QRCode), typeof(SfBarcodeGenerator), propertyChanged: Redraw);

        public static readonly BindableProperty ForegroundColorProperty =
            BindableProperty.Create(nameof(ForegroundColor), typeof(Color), typeof(SfBarcodeGenerator), Colors.Black, propertyChanged: Redraw);

        public SfBarcodeGenerator()
        {
            Content = new Image();
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(BackgroundColor))
                    Redraw(this, null, null);
            };
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public QRCode Symbology
        {
            get => (QRCode)GetValue(SymbologyProperty);
            set => SetValue(SymbologyProperty, value);
        }

        public Color ForegroundColor
        {
            get => (Color)GetValue(ForegroundColorProperty);
            set => SetValue(ForegroundColorProperty, value);
        }

        /// <summary>
        /// The PNG of the QR code last drawn; null while there is no Value or no Symbology.
        /// </summary>
        public byte[] Png { get; private set; }

        static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            var generator = (SfBarcodeGenerator)bindable;
            generator.Png = null;
            if (generator.Symbology != null && !string.IsNullOrEmpty(generator.Value))
            {
                using var data = QRCodeGenerator.GenerateQrCode(generator.Value, QRCodeGenerator.ECCLevel.M);
                generator.Png = new PngByteQRCode(data).GetGraphic(10, Rgba(generator.ForegroundColor ?? Colors.Black), Rgba(generator.BackgroundColor ?? Colors.White));
            }
            byte[] png = generator.Png;
            ((Image)generator.Content).Source = png == null ? null : ImageSource.FromStream(() => new MemoryStream(png));
        }

        static byte[] Rgba(Color color)
        {
            color.ToRgba(out byte r, out byte g, out byte b, out byte a);
            return new[] { r, g, b, a };
        }
    }
}
