// Stand-in for the MAUI community toolkit's value converters (the package is not served here):
// the ones the app's XAML and SelmeRaDictionary declare, each doing what its name says.
using System.Collections;
using System.Globalization;

namespace CommunityToolkit.Maui.Converters
{
    /// <summary>
    /// A one-way converter from the bound value (and the converter parameter) to a result.
    /// </summary>
    public abstract class ValueTestConverter(Func<object, object, object> convert) : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => convert(value, parameter);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public class InvertedBoolConverter() : ValueTestConverter((v, p) => !(v is bool b && b))
    {
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class IsStringNotNullOrEmptyConverter() : ValueTestConverter((v, p) => !string.IsNullOrEmpty(v as string));

    public class IsStringNullOrEmptyConverter() : ValueTestConverter((v, p) => string.IsNullOrEmpty(v as string));

    public class IsNotNullConverter() : ValueTestConverter((v, p) => v != null);

    public class IsNullConverter() : ValueTestConverter((v, p) => v == null);

    public class IsListNullOrEmptyConverter() : ValueTestConverter((v, p) => !(v is IEnumerable e && e.GetEnumerator().MoveNext()));

    public class IsListNotNullOrEmptyConverter() : ValueTestConverter((v, p) => v is IEnumerable e && e.GetEnumerator().MoveNext());

    public class IsEqualConverter() : ValueTestConverter((v, p) => Equals(v, p));

    public class IntToBoolConverter() : ValueTestConverter((v, p) => v is int i && i != 0);

    public class DateTimeOffsetConverter() : ValueTestConverter((v, p) => v is DateTimeOffset d ? d.DateTime : v)
    {
        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value is DateTime d ? new DateTimeOffset(d) : value;
    }
}
