/*
 * Shows a birth date as the age it gives today, e.g. "29 years old".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Seldania
{
	public class BirthDateToAgeConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is DateTime birthDate ? Helper.GetAge(DateTime.Today, birthDate) + " " + AppResources.YearsOld : null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
