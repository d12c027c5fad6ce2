namespace Seldania
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    /// <summary>
    /// Input is tab separated as city, region, country and an optional district. Example:
    /// "Austin\tTX\tUS" gives "Austin, TX".
    /// </summary>
    public class PositionNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;

            if (string.IsNullOrWhiteSpace(s))
                return AppResources.UnknownPosition;
        
            var p = s.Split('\t');
            // Strings with fewer than three fields, such as names saved earlier as plain text, are
            // shown as they are.
            if (p.Length < 3)
            {
                return s;
            }

            var city = p[0];
            var region = p[1];
            var country = p[2];
            var district = p.Length > 3 ? p[3] : null;

            s = city;
            // The region is shown only for US places. Example: "Lyon\tARA\tFR\tCentre" gives
            // "Lyon, Centre".
            if (string.Equals(country, "US", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(region))
            {
                s += ", " + region;
            }
            if (!string.IsNullOrEmpty(district))
            {
                s += ", " + district;
            }

            return s;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
