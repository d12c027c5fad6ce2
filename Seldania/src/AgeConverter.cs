/*
 * Binds an age filter to an age picker, whose items run from MIN_AGE to MAX_AGE: the item's index
 * is the age minus MIN_AGE.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Seldania
{
	public class AgeConverter : IValueConverter
	{
		public const int MIN_AGE = 18;
		public const int MAX_AGE = 100;

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is int age ? age - MIN_AGE : -1;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is int index && index >= 0 ? MIN_AGE + index : (int?)null;
		}
	}
}
