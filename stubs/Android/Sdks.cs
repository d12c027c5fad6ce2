// Stand-in for the Android SDK bindings the head calls: Google Play Services Ads
// (Android.Gms.Ads), the OneSignal SDK (Com.OneSignal), HockeyApp (HockeyApp.Android) and the
// Facebook SDK (Xamarin.Facebook). Ads load at once and show on the screen printer; OneSignal is a
// plain push service that keeps tags and hands notifications a test delivers to the app's handlers.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Com.OneSignal.Abstractions;
using Xamarin.Forms.Platform.Android;

namespace Android.Gms.Ads
{
	public static class MobileAds
	{
		/// <summary>
		/// Does nothing in this stub; the real Google Mobile Ads SDK starts its initialization
		/// here.
		/// </summary>
		public static void Initialize(Context context, string applicationCode)
		{
		}
	}

	public class AdRequest : Java.Lang.Object
	{
		// The stand-in ad service serves no targeted ads, so the targeting is not kept.
		public class Builder : Java.Lang.Object
		{
			public Builder SetGender(int gender)
			{
				return this;
			}

			public Builder SetBirthday(Java.Util.Date birthday)
			{
				return this;
			}

			public Builder SetLocation(Android.Locations.Location location)
			{
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class AdSize : Java.Lang.Object
	{
		public static AdSize Banner { get; } = new AdSize();
	}

	public class AdView : ViewGroup
	{
		public AdView(Context context)
			: base(context)
		{
		}

		public AdSize AdSize { get; set; }
		public string AdUnitId { get; set; }

		public void LoadAd(AdRequest request)
		{
			// Only a missing ad unit ID throws here, while the real AdView also throws when the ad
			// size is unset; past this check, this stub requests no ad at all.
			if (string.IsNullOrEmpty(AdUnitId))
				throw new InvalidOperationException("The ad size and ad unit ID must be set before loadAd is called.");
		}
	}

	public class InterstitialAd : Java.Lang.Object
	{
		public InterstitialAd(Context context)
		{
		}

		public string AdUnitId { get; set; }
		public bool IsLoaded { get; private set; }

		public void LoadAd(AdRequest request)
		{
			if (string.IsNullOrEmpty(AdUnitId))
				throw new InvalidOperationException("The ad unit ID must be set on InterstitialAd before loadAd is called.");
			// Marks the ad loaded at once, where the real SDK sets IsLoaded only after an ad
			// arrives from the network.
			IsLoaded = true;
		}

		// A loaded ad is shown once.
		public void Show()
		{
			if (!IsLoaded)
				return;
			IsLoaded = false;
			Screen.Print("ad: interstitial " + AdUnitId);
		}
	}
}

namespace Com.OneSignal.Abstractions
{
	public enum OSInFocusDisplayOption
	{
		None = 0
	}

	public delegate void NotificationReceived(OSNotification notification);

	public delegate void NotificationOpened(OSNotificationOpenedResult result);

	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public class OSNotificationPayload
	{
		public string notificationID;
		public Dictionary<string, object> additionalData;
	}

	public class OSNotification
	{
		public OSNotificationPayload payload;
	}

	public class OSNotificationOpenedResult
	{
		public OSNotification notification;
	}

	public interface IOneSignal
	{
		IOneSignal StartInit(string appId);
		IOneSignal HandleNotificationReceived(NotificationReceived callback);
		IOneSignal HandleNotificationOpened(NotificationOpened callback);
		IOneSignal InFocusDisplaying(OSInFocusDisplayOption display);
		void EndInit();
		void IdsAvailable(IdsAvailableCallback callback);
		void RegisterForPushNotifications();
		void SendTag(string key, string value);
		void DeleteTag(string key);
	}
}

namespace Com.OneSignal
{
	public static class OneSignal
	{
		public static IOneSignal Current { get; } = new OneSignalImplementation();

		public enum LOG_LEVEL
		{

		}
	}

	// The device's push service: one player id per install, the tags the app sends, and the
	// handlers the app registers, which Deliver calls.
	public sealed class OneSignalImplementation : IOneSignal
	{
		readonly object _lock = new object();
		readonly Dictionary<string, string> _tags = new Dictionary<string, string>();
		readonly List<IdsAvailableCallback> _idsCallbacks = new List<IdsAvailableCallback>();
		NotificationReceived _received;
		NotificationOpened _opened;
		bool _started;

		public string PlayerId { get; } = Guid.NewGuid().ToString();
		public string PushToken { get; } = Guid.NewGuid().ToString("N");

		public IReadOnlyDictionary<string, string> Tags
		{
			get { lock (_lock) return new Dictionary<string, string>(_tags); }
		}

		public IOneSignal StartInit(string appId)
		{
			// The app ID is ignored in this stub, unlike the real SDK, which starts against that
			// app.
			return this;
		}

		public IOneSignal HandleNotificationReceived(NotificationReceived callback)
		{
			_received = callback;
			return this;
		}

		public IOneSignal HandleNotificationOpened(NotificationOpened callback)
		{
			_opened = callback;
			return this;
		}

		public IOneSignal InFocusDisplaying(OSInFocusDisplayOption display)
		{
			return this;
		}

		public void EndInit()
		{
			IdsAvailableCallback[] waiting;
			lock (_lock)
			{
				_started = true;
				waiting = _idsCallbacks.ToArray();
				_idsCallbacks.Clear();
			}
			foreach (var callback in waiting)
				callback(PlayerId, PushToken);
		}

		// The ids are known once the SDK has started.
		public void IdsAvailable(IdsAvailableCallback callback)
		{
			lock (_lock)
			{
				if (!_started)
				{
					_idsCallbacks.Add(callback);
					return;
				}
			}
			callback(PlayerId, PushToken);
		}

		public void RegisterForPushNotifications()
		{
		}

		public void SendTag(string key, string value)
		{
			// Tags stay in this local dictionary; the real SDK sends them to OneSignal's servers.
			lock (_lock)
				_tags[key] = value;
		}

		public void DeleteTag(string key)
		{
			lock (_lock)
				_tags.Remove(key);
		}

		// A push arrives (opened: the user tapped it). It reaches the app only once the SDK has
		// started; returns whether it did.
		public bool Deliver(Dictionary<string, object> additionalData, bool opened, string notificationId = null)
		{
			if (!_started)
				return false;
			var notification = new OSNotification
			{
				payload = new OSNotificationPayload { notificationID = notificationId ?? Guid.NewGuid().ToString(), additionalData = additionalData }
			};
			if (opened)
				_opened?.Invoke(new OSNotificationOpenedResult { notification = notification });
			else
				_received?.Invoke(notification);
			return true;
		}
	}
}

namespace HockeyApp.Android
{
	public abstract class CrashManagerListener : Java.Lang.Object
	{
		public virtual bool ShouldAutoUploadCrashes()
		{
			return false;
		}

		public virtual bool IncludeDeviceData()
		{
			return false;
		}

		public virtual bool IncludeThreadDetails()
		{
			return false;
		}

		public virtual string UserID
		{
			get { return null; }
		}
	}

	public static class CrashManager
	{
		public static CrashManagerListener Listener { get; private set; }

		public static void Register(Context context, string appIdentifier, CrashManagerListener listener)
		{
			// Only keeps the listener; the real CrashManager also looks for crash reports saved on
			// the device and may send them.
			Listener = listener;
		}
	}
}


namespace HockeyApp.Android.Metrics
{
	public static class MetricsManager
	{
	}
}

namespace Xamarin.Facebook
{

	public static class FacebookSdk
	{
		public static bool IsInitialized { get; private set; }

		public static void SdkInitialize(Context applicationContext)
		{
			IsInitialized = true;
		}
	}
}

namespace Xamarin.Facebook.AppEvents
{
	public class AppEventsLogger : Java.Lang.Object
	{
		public static void ActivateApp(Application application)
		{
			if (!FacebookSdk.IsInitialized)
				throw new InvalidOperationException("The SDK has not been initialized, make sure to call FacebookSdk.sdkInitialize() first.");
		}


		public static AppEventsLogger NewLogger(Context context)
		{
			if (!FacebookSdk.IsInitialized)
				throw new InvalidOperationException("The SDK has not been initialized, make sure to call FacebookSdk.sdkInitialize() first.");
			return new AppEventsLogger();
		}
	}
}
