/*
 * The distance filter as the user picks it: a number of kilometres, or no limit (DISTANCE_NULL,
 * also what is sent when the position is unknown).
 */
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Seldania
{
	public class FilterDistanceConverter : IValueConverter
	{
		public const double DISTANCE_NULL = -1;

		static readonly double[] Distances = { 10, 25, 50, 100, 250, 500 };

		public string GetNoLimitString()
		{
			return AppResources.Anywhere;
		}

		/// <summary>
		/// The choices of the distance action sheet, no limit last.
		/// </summary>
		public string[] GetItems()
		{
			return Distances.Select(d => (string)Convert(d, null, null, null)).Concat(new[] { GetNoLimitString() }).ToArray();
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var km = value as double?;
			if (km == null || km == DISTANCE_NULL)
				return GetNoLimitString();
			return String.Format(CultureInfo.InvariantCulture, "{0} km", km);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var km = Distances.Where(d => Equals(Convert(d, null, null, null), value)).Cast<double?>().FirstOrDefault();
			return km ?? DISTANCE_NULL;
		}
	}
}
