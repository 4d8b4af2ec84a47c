using System.Globalization;

namespace DravaRen.Helpers
{
    /// <summary>
    /// Shows an objet code as display text. The tree holds no display format for the code, so the
    /// code is shown as it is stored; null shows as empty text.
    /// </summary>
    public class ReadablePELTAVIAObjetCodeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
