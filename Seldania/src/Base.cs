/*
 * Wraps server replies as a status code with either typed data or an error, and gives service
 * classes a base that keeps the shared service locator and persists values under string keys in
 * the platform settings store. Init must run before any Save or Load call, because every failure
 * path logs through the locator's Logger. Objects go through JSON with one shared serializer
 * setup, so values written by SaveObject read back with LoadObject under the same key.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Newtonsoft.Json;

namespace Seldania
{
	public class ApiResponse<T>
	{
		public HttpStatusCode StatusCode { get; set; }
		public T Data { get; set; }
		public ApiReponseError Error { get; set; }

		public override string ToString()
		{
			// Prints the numeric code and then the enum name, so NotFound becomes "404 NotFound".
			return string.Format("{0} {1}", (int)StatusCode, StatusCode);
		}
	}

	public class ApiResponse : ApiResponse<object>
	{
	}

	public class ApiReponseError
	{
		public ErrorCode? ErrorCode;
		public string ErrorMessage;
	}

	public class Initializable : ObservableObject, IInitializable
	{
		JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
		{
			DateFormatHandling = DateFormatHandling.IsoDateFormat,
			Formatting = Formatting.None,
			StringEscapeHandling = StringEscapeHandling.Default,
			NullValueHandling = NullValueHandling.Ignore,
		};

		protected IServiceLocator _serviceLocator;

		public virtual void Init(IServiceLocator serviceLocator)
		{
			_serviceLocator = serviceLocator;
		}

		protected void Save<T>(string key, T value)
		{
			try
			{
				CrossSettings.Current.AddOrUpdateValue(key, value);
			}
			catch (Exception ex)
			{
				_serviceLocator.Logger.LogException(ex, "Initializable.SaveObject {0}", key);
			}
		}

		protected void SaveObject<T>(string key, T value)
		{
			try
			{
				var json = JsonConvert.SerializeObject(value, _jsonSettings);
				Save(key, json);
			}
			catch (Exception ex)
			{
				_serviceLocator.Logger.LogException(ex, "Initializable.SaveObject {0}", key);
				// If serialization fails, the key is overwritten with an empty string, so an
				// earlier value stored under it is not read back later.
				try
				{
					Save(key, "");
				}
				catch (Exception ex2)
				{
					_serviceLocator.Logger.LogException(ex2, "Initializable.SaveObject.2 {0}", key);
				}
			}
		}

		protected T LoadObject<T>(string key)
		{
			try
			{
				var json = Load<string>(key);
				// A missing key yields null from Load, which maps to default(T) without calling
				// the deserializer.
				if (json == null)
					return default(T);
				return JsonConvert.DeserializeObject<T>(json, _jsonSettings);
			}
			catch (Exception ex)
			{
				_serviceLocator.Logger.LogException(ex, "Initializable.LoadObject {0}", key);
				return default(T);
			}
		}

		protected T Load<T>(string key, T defaultValue)
		{
			try
			{
				return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
			}
			catch (Exception ex)
			{
				_serviceLocator.Logger.LogException(ex, "Initializable.Load {0}", key);
				return defaultValue;
			}
		}

		protected T Load<T>(string key)
		{
			try
			{
				return CrossSettings.Current.GetValueOrDefault<T>(key, default(T));
			}
			catch (Exception ex)
			{
				_serviceLocator.Logger.LogException(ex, "Initializable.Load {0}", key);
				return default(T);
			}
		}
	}
}
