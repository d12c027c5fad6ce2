/*
 * Turns a Plugin.Geolocator Position into a map URL or an address string, and opens the GPS
 * settings.
 */
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Seldania
{
	public interface IGeoProvider
	{
		bool SupportsMapUrl();
		string GetMapUrl(Position position);
		Task<string> ReverseGeocodeAsync(Position position);

		void OpenGpsSettings();
	}
}
