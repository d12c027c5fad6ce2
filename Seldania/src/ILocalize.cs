/*
 * Provides the timezone, the current culture and a way to set it, and whether the device uses
 * metric units.
 */
using System.Globalization;

namespace Seldania
{
    public interface ILocalize
    {
		string GetTimezone();

        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo culture);

		bool IsMetric { get; }
    }
}
