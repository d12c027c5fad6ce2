// Stand-in for the Plugin.Settings package (Xam.Plugins.Settings): the app's key/value settings,
// kept in a JSON file (settings.json) in the folder named by SELDANIA_SETTINGS_DIR, read at each
// call (default: ~/.seldania). Values read back with the type they are asked for.
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		T GetValueOrDefault<T>(string key, T defaultValue = default(T));
		bool AddOrUpdateValue<T>(string key, T value);
		bool Contains(string key);
		void Remove(string key);
	}
}

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		static readonly ISettings _current = new SettingsImplementation();

		public static ISettings Current
		{
			get { return _current; }
		}
	}

	public class SettingsImplementation : ISettings
	{
		static readonly object _lock = new object();

		// The file is read and written on each call, so a change of SELDANIA_SETTINGS_DIR takes
		// effect at once and the values outlive the process.
		public static string FilePath
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("SELDANIA_SETTINGS_DIR");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".seldania");
				return Path.Combine(dir, "settings.json");
			}
		}

		static JObject Read(string path)
		{
			if (!File.Exists(path))
				return new JObject();
			using (var reader = new JsonTextReader(new StreamReader(path)) { DateParseHandling = DateParseHandling.None })
			{
				return JObject.Load(reader);
			}
		}

		static void Write(string path, JObject values)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var tmp = path + ".tmp";
			File.WriteAllText(tmp, values.ToString(Formatting.Indented));
			File.Move(tmp, path, true);
		}

		public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
		{
			JToken token;
			lock (_lock)
			{
				if (!Read(FilePath).TryGetValue(key, out token) || token.Type == JTokenType.Null)
					return defaultValue;
			}
			var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			// DateTime is kept as a round-trip string, so its Kind comes back too.
			if (type == typeof(DateTime))
				return (T)(object)DateTime.Parse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type == typeof(string))
				return (T)(object)(token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None));
			return token.ToObject<T>();
		}

		public bool AddOrUpdateValue<T>(string key, T value)
		{
			if (value == null)
			{
				// As the real plugin does, a null value removes the key.
				Remove(key);
				return true;
			}
			JToken token;
			if (value is DateTime)
				token = new JValue(((DateTime)(object)value).ToString("o", CultureInfo.InvariantCulture));
			else
				token = JToken.FromObject(value);
			lock (_lock)
			{
				var path = FilePath;
				var values = Read(path);
				values[key] = token;
				Write(path, values);
			}
			return true;
		}

		public bool Contains(string key)
		{
			lock (_lock)
			{
				return Read(FilePath).ContainsKey(key);
			}
		}

		public void Remove(string key)
		{
			lock (_lock)
			{
				var path = FilePath;
				var values = Read(path);
				if (values.Remove(key))
					Write(path, values);
			}
		}
	}
}
