/*
 * Turns a tab-separated position name into display text, or the unknown-position text when blank.
 */
namespace Seldania
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;

    public class PositionNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = value as string;

            if (string.IsNullOrWhiteSpace(name))
                return AppResources.UnknownPosition;
        
            // Fields are city, region, country and optional district; fewer than three return the
            // input unchanged. For example "Austin\tTX\tUS\tDowntown" gives "Austin, TX,
            // Downtown", while "Lyon\tARA\tFR" gives "Lyon".
            var fields = name.Split('\t');
            if (fields.Length < 3)
            {
                return name;
            }

            var city = fields[0];
            var region = fields[1];
            var country = fields[2];
            var district = fields.Length > 3 ? fields[3] : null;

            name = city;
            // The region is added only for country "US", compared ignoring case.
            if (string.Equals(country, "US", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(region))
            {
                name += ", " + region;
            }
            if (!string.IsNullOrEmpty(district))
            {
                name += ", " + district;
            }

            return name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
