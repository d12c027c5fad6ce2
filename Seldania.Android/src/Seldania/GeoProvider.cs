/*
 * The place name of a position from the device's geocoder (its locality). No map URL is offered,
 * and the location settings screen is not opened.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Locations;
using Plugin.Geolocator.Abstractions;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.GeoProvider))]
namespace Seldania
{
	public class GeoProvider : IGeoProvider
	{
		public bool SupportsMapUrl()
		{
			return false;
		}

		public string GetMapUrl(Position position)
		{
			return null;
		}

		public async Task<string> ReverseGeocodeAsync(Position position)
		{
			var addresses = await new Geocoder(Android.App.Application.Context).GetFromLocationAsync(position.Latitude, position.Longitude, 1);
			return addresses.FirstOrDefault()?.Locality;
		}

		public void OpenGpsSettings()
		{
		}
	}
}
