/*
 * Maps a bound value to an opacity: true gives 0.0 and anything else, including null, gives 1.0;
 * converting back is unsupported.
 */
namespace Seldania
{
	using System;
    using System.Globalization;
	using Xamarin.Forms;

    public class OpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return object.Equals(value, true) ? 0.0 : 1.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
