/*
 * A one-way binding converter that replaces a null or empty-string value with a single space and
 * passes any other value through unchanged; converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Seldania
{
    public class NonEmptyStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && !value.Equals(""))
            {
                return value;
            }
            return " ";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
