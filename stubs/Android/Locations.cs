// Stand-in for Mono.Android's Android.Locations: a position, and the device's Geocoder. It names
// the place of a position from the setting SELDANIA_PLACE when that is set, and else finds no
// address.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Locations
{
	public class Location : Java.Lang.Object
	{
		public Location(string provider)
		{
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class Address : Java.Lang.Object
	{
		public string Locality { get; set; }
	}

	public sealed class Geocoder : Java.Lang.Object
	{
		public Geocoder(Context context)
		{
		}

		public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults)
		{
			IList<Address> addresses = new List<Address>();
			var place = Environment.GetEnvironmentVariable("SELDANIA_PLACE");
			if (!string.IsNullOrWhiteSpace(place) && maxResults > 0)
				addresses.Add(new Address { Locality = place.Trim() });

			return Task.FromResult(addresses);
		}
	}
}
