/*
 * Maps a bound value of boolean true to opacity 0.0, hiding the element. Anything else, including
 * false or null, maps to full opacity 1.0.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
	public class BooleanToOpacityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Object.Equals(value, true) ? 0.0 : 1.0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
