/*
 * The device's language, time zone and measurement system, read from the Android locale.
 */
using System.Globalization;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.Localize))]
namespace Seldania
{
	public class Localize : ILocalize
	{
		public string GetTimezone()
		{
			return Java.Util.TimeZone.Default.ID;
		}

		/// <summary>
		/// Android writes a locale as "en_US"; .NET wants "en-US". A locale .NET does not know falls
		/// back to its language alone, and then to English.
		/// </summary>
		public CultureInfo GetCurrentCultureInfo()
		{
			var locale = Java.Util.Locale.Default;
			try
			{
				return new CultureInfo(locale.ToString().Replace("_", "-"));
			}
			catch (CultureNotFoundException)
			{
				try
				{
					return new CultureInfo(locale.Language);
				}
				catch (CultureNotFoundException)
				{
					return new CultureInfo("en");
				}
			}
		}

		public void SetLocale(CultureInfo culture)
		{
			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;
		}

		/// <summary>
		/// Only the United States, Liberia and Myanmar use imperial units.
		/// </summary>
		public bool IsMetric
		{
			get
			{
				var country = Java.Util.Locale.Default.Country;
				return country != "US" && country != "LR" && country != "MM";
			}
		}
	}
}
