/*
 * The app's Facebook app-events logger, which MainApplication creates at start.
 */
using Xamarin.Facebook.AppEvents;

namespace Seldania
{
	public static class FacebookAnalytics
	{
		public static AppEventsLogger AppEventsLogger { get; set; }
	}
}
