// Stand-in for the Java side of Mono.Android (Java.Lang.Object, Java.Util.Locale/TimeZone) and for
// Org.Json.JSONObject: the base of every Android object, the device's locale and time zone, and a
// JSON object read as Android's org.json reads it.
using System;
using System.Globalization;
using System.Text.Json;
using Android.Runtime;

namespace Java.Lang
{
	// Only Object lives here: SvgImageView imports Java.Lang beside System, so more names would clash.
	public class Object : IDisposable
	{
		public Object()
		{
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}

namespace Java.Util
{
	// A calendar date: the year counted from 1900, the month from 0.
	public sealed class Date : Java.Lang.Object
	{
		public Date(int year, int month, int day)
		{
		}
	}

	// The device's language setting: the process's culture, en_US when it has none.
	public sealed class Locale : Java.Lang.Object
	{
		Locale(CultureInfo culture)
		{
			Language = culture.TwoLetterISOLanguageName;
			Country = culture.Name.Contains("-") ? new RegionInfo(culture.Name).TwoLetterISORegionName : "";
		}

		public static Locale Default
		{
			get
			{
				var culture = CultureInfo.CurrentUICulture;
				return new Locale(string.IsNullOrEmpty(culture.Name) ? new CultureInfo("en-US") : culture);
			}
		}

		public string Language { get; }
		public string Country { get; }

		public override string ToString()
		{
			return Country.Length > 0 ? Language + "_" + Country : Language;
		}
	}

	public sealed class TimeZone : Java.Lang.Object
	{
		public static TimeZone Default
		{
			get { return new TimeZone { ID = TimeZoneInfo.Local.Id }; }
		}

		public string ID { get; private set; }
	}
}

namespace Org.Json
{
	public class JSONObject : Java.Lang.Object
	{
		readonly JsonElement _json;

		public JSONObject(string json)
		{
			_json = JsonDocument.Parse(json).RootElement.Clone();
		}

		public bool IsNull(string name)
		{
			return !_json.TryGetProperty(name, out var value) || value.ValueKind == JsonValueKind.Null;
		}

		JsonElement Get(string name)
		{
			if (!_json.TryGetProperty(name, out var value))
				throw new InvalidOperationException("JSONObject[\"" + name + "\"] not found.");
			return value;
		}

		// org.json coerces: a number held as a string still reads as a number, and the reverse.
		public long GetLong(string name)
		{
			var value = Get(name);
			return value.ValueKind == JsonValueKind.String ? long.Parse(value.GetString(), CultureInfo.InvariantCulture) : (long)value.GetDouble();
		}

		public int GetInt(string name)
		{
			return checked((int)GetLong(name));
		}

		public string GetString(string name)
		{
			var value = Get(name);
			return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
		}

		public override string ToString()
		{
			return _json.GetRawText();
		}
	}
}
