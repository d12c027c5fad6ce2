using System;
using System.Globalization;
using Xamarin.Forms;

namespace Seldania
{
    /// <summary>
    /// The like button's FontAwesome heart: full once the user has liked, outlined before.
    /// </summary>
    public class LikeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Equals(value, true) ? "\uF004" : "\uF08A";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
