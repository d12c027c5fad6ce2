// Stand-in for the Plugin.Geolocator package (Xam.Plugin.Geolocator): the device's position comes
// from SELDANIA_POSITION ("lat,lon", invariant culture), read at call time. When it is unset,
// geolocation is neither available nor enabled and GetPositionAsync throws
// GeolocationException(PositionUnavailable), as the real plugin does without a provider.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
	public class Position
	{

		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public enum GeolocationError
	{
		PositionUnavailable
	}

	public class GeolocationException : Exception
	{
		public GeolocationException(GeolocationError error)
			: base("A geolocation error occured: " + error)
		{
			Error = error;
		}

		public GeolocationError Error { get; private set; }
	}

	public interface IGeolocator
	{

		Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
	}
}

namespace Plugin.Geolocator
{
	public static class CrossGeolocator
	{
		static readonly IGeolocator _current = new GeolocatorImplementation();

		public static IGeolocator Current
		{
			get { return _current; }
		}
	}

	public class GeolocatorImplementation : IGeolocator
	{

		// The position named by SELDANIA_POSITION, or null when there is none.
		static Position Read()
		{
			var value = Environment.GetEnvironmentVariable("SELDANIA_POSITION");
			if (string.IsNullOrWhiteSpace(value))
				return null;
			var parts = value.Split(',');
			if (parts.Length != 2)
				throw new FormatException("SELDANIA_POSITION must be \"lat,lon\": " + value);
			return new Position
			{

				Latitude = double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
				Longitude = double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture),
			};
		}

		public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
		{
			if (timeout.HasValue && timeout.Value <= TimeSpan.Zero)
				throw new ArgumentOutOfRangeException(nameof(timeout), "Timeout must be positive");
			token?.ThrowIfCancellationRequested();
			var position = Read();
			if (position == null)
				throw new GeolocationException(GeolocationError.PositionUnavailable);
			return Task.FromResult(position);
		}
	}
}
