using Xamarin.Forms;
using System;
using System.Globalization;

namespace Seldania
{
	public class GenderConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The answers the "I am" question offers: Man for Male, Woman for Female.
			return Equals (value, Gender.Female) ? AppResources.Woman : AppResources.Man;
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// One-way binding only; any write-back throws.
			throw new NotSupportedException ();
		}
	}
}
