/*
 * Returns true only when the shared TimeSpanToStringConverter turns the bound value into a string
 * that is neither null nor a single space.
 */
using System;
using System.Text;
using Xamarin.Forms;

namespace Seldania {
	public class IsLeftTimeVisible : IValueConverter {
		/// <summary>
		/// One static instance is shared by every converter instance.
		/// </summary>
		static TimeSpanToStringConverter _converter = new TimeSpanToStringConverter ();

		#region IValueConverter implementation

		public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			String result = _converter.Convert (value, null, null, culture) as String;
			// A result that is not a string becomes null via as, giving false.
			return result != null && result != " ";
		}

		public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only one-way conversion is supported.
			throw new NotSupportedException ();
		}

		#endregion

	}
}
