/*
 * Dims an element to half opacity when the bound value is boolean true and leaves it fully opaque
 * otherwise.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
    public class TrueToHalfOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The int literal 1 is promoted to double, so both branches are boxed as double, 0.5
            // or 1.0.
            return Object.Equals(value, true) ? 0.5 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
