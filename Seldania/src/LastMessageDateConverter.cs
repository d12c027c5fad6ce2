/*
 * Formats a bound timestamp in local time. A timestamp on today's date shows only the short time,
 * and any other date shows a long date without the weekday. A null or non-date value gives an
 * empty string.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
	public class LastMessageDateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null || !(value is DateTime))
			{
				return string.Empty;
			}

			// A value whose kind is unspecified is treated as UTC here, and one that is already
			// local stays unchanged.
			var date = ((DateTime)value).ToLocalTime();

			if (DateTime.Now.Date == date.Date)
			{
				// today
				return date.ToString(culture.DateTimeFormat.ShortTimePattern);
			}
			else
			{
				// earlier date
				return date.ToString(Helper.GetLongDatePatternWithoutWeekday(culture));
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
