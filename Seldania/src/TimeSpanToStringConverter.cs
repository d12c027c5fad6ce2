/*
 * Formats a TimeSpan as hours, minutes and seconds for display, and parses text back into a
 * TimeSpan when a binding writes to its source.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Seldania
{
	public class TimeSpanToStringConverter : IValueConverter
	{
		const string EMPTY = " ";

		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return EMPTY;
			}

			TimeSpan span = (TimeSpan)value;
			// A zero or negative span counts as run out and shows 00:00:00.
			if (span.TotalHours <= 0)
				span = TimeSpan.Zero;

			// Only the hours component is shown, so days drop out: one day and two hours shows
			// 02:00:00.
			return span.ToString ("hh\\:mm\\:ss");
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			string stringValue = value as string;

			TimeSpan timespan;
			if (TimeSpan.TryParse (stringValue, out timespan)) {
				return timespan;
			}

			throw new Exception ("Unable to convert string to date time");
		}
	}
}
