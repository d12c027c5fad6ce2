/*
 * Turns a FilterGender value into localized label text for bindings; converting back is not
 * supported.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace Seldania
{
	public class FilterGenderConverter : IValueConverter
	{
		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			if(Equals (value, FilterGender.Male))
			{
				return AppResources.Men;
			}
			else if(Equals (value, FilterGender.Female))
			{
				return AppResources.Women;
			}

			// Any other value, null included, falls through to the combined label.
			return AppResources.MenAndWomen;
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException ();
		}
	}
}
