/*
 * Wraps the CrossSettings key-value store so that no call throws. Each method catches any
 * exception and logs it with the key; loads then return the caller's default, or default(T) for
 * objects, and Contains returns false. Objects are stored as JSON text through the string
 * overloads, so Save<T> and Load<T> must be used as a pair for a key.
 */
using System;
using Newtonsoft.Json;
using Plugin.Settings;
using Xamarin.Forms;

namespace Seldania
{	
	public class DataBag : IDataBag
	{
		protected ILogger Logger => DependencyService.Get<ILogger>();

		/// <summary>
		/// Overload resolution prefers these non-generic overloads over Save&lt;T&gt; for string,
		/// int, double, bool and DateTime arguments.
		/// </summary>
		public void Save(string key, string value)
		{
			try
			{
				CrossSettings.Current.AddOrUpdateValue(key, value);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Save {key}");
			}
		}

		public void Save(string key, int value)
		{
			try
			{
				CrossSettings.Current.AddOrUpdateValue(key, value);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Save {key}");
			}
		}

		public void Save(string key, double value)
		{
			try
			{
				CrossSettings.Current.AddOrUpdateValue(key, value);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Save {key}");
			}
		}

		public void Save(string key, bool value)
		{
			try
			{
				CrossSettings.Current.AddOrUpdateValue(key, value);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Save {key}");
			}
		}

		public void Save(string key, DateTime value)
		{
			try
			{
				CrossSettings.Current.AddOrUpdateValue(key, value);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Save {key}");
			}
		}

		/// <summary>
		/// Because the string overload catches its own errors, this catch mainly sees serialization
		/// failures.
		/// </summary>
		public void Save<T>(string key, T value)
		{
			try
			{
				var jsonStr = JsonConvert.SerializeObject(value, _jsonSettings);
				Save(key, jsonStr);
			} 
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.SaveObject {key}");
				try
				{
					// On failure the key is overwritten with an empty string, so Load<T> does not
					// read any earlier JSON for it.
					Save(key, string.Empty);
				}
				catch (Exception e2)
				{
					Logger.LogException(e2, $"DataBag.SaveObject.2 {key}");
				}
			}
		}

		public bool Contains(string key)
		{
			try
			{
				return CrossSettings.Current.Contains(key);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Contains {key}");
				// A failure is reported as false, which callers cannot tell apart from a missing
				// key.
				return false;
			}
		}

		public void Remove(string key)
		{
			try
			{
				CrossSettings.Current.Remove(key);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Remove {key}");
			}
		}

		public string Load(string key, string defaultValue)
		{
			try
			{
				return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Load {key}");
				return defaultValue;
			}
		}

		public int Load(string key, int defaultValue)
		{
			try
			{
				return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Load {key}");
				return defaultValue;
			}
		}

		public bool Load(string key, bool defaultValue)
		{
			try
			{
				return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Load {key}");
				return defaultValue;
			}
		}

		public double Load(string key, double defaultValue)
		{
			try
			{
				return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Load {key}");
				return defaultValue;
			}
		}

		public DateTime Load(string key, DateTime defaultValue)
		{
			try
			{
				return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.Load {key}");
				return defaultValue;
			}
		}

		public T Load<T>(string key)
		{
			try
			{
				// The null literal binds to the string overload, the only one whose default can be
				// null; a missing key thus yields default(T).
				var jsonStr = Load(key, null);

				return (jsonStr == null) ? default(T): JsonConvert.DeserializeObject<T>(jsonStr, _jsonSettings);
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"DataBag.LoadObject {key}");
				// default(T) is null for reference types and zero-like for value types, e.g. 0 for
				// int.
				return default(T);
			}
		}

		/// <summary>
		/// Dates are written in ISO format, output is compact, and null properties are left out of
		/// the JSON.
		/// </summary>
		private JsonSerializerSettings _jsonSettings = new JsonSerializerSettings()
		{ 
			DateFormatHandling = DateFormatHandling.IsoDateFormat,
			Formatting = Formatting.None,
			StringEscapeHandling = StringEscapeHandling.Default,
			NullValueHandling = NullValueHandling.Ignore,
		};

	}
}
