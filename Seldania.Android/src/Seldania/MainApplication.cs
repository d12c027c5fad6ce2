/*
 * Starts up the Android app. The constructor flags emulator builds, and OnCreate registers the app
 * for activity lifecycle callbacks, initializes the Facebook SDK and event logging, and stores a
 * logger in FacebookAnalytics. The created, started and resumed callbacks point
 * CrossCurrentActivity at that activity, while the other callbacks do nothing. The callbacks are
 * unregistered on terminate.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;

namespace Seldania
{
	[Application]
	public class MainApplication : Application, Application.IActivityLifecycleCallbacks
	{
		public static bool IsEmulator { get; set; }

		public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer) 
		{
			// This is computed once, in the constructor before OnCreate runs, and kept in a static
			// property that can be read from anywhere.
			IsEmulator = DetectEmulator();
		}

		public override void OnCreate()
		{
			base.OnCreate();
			RegisterActivityLifecycleCallbacks(this);
			// The SDK is initialized first, before app activation and logger creation use it.
			Xamarin.Facebook.FacebookSdk.SdkInitialize(ApplicationContext);
			Xamarin.Facebook.AppEvents.AppEventsLogger.ActivateApp(this);
			FacebookAnalytics.AppEventsLogger = Xamarin.Facebook.AppEvents.AppEventsLogger.NewLogger(this);
		}

		public override void OnTerminate()
		{
			base.OnTerminate();
			UnregisterActivityLifecycleCallbacks(this);
		}

		public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
		{
			Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivityDestroyed(Activity activity)
		{

		}

		public void OnActivityPaused(Activity activity)
		{

		}

		public void OnActivityResumed(Activity activity)
		{
			Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
		{

		}

		public void OnActivityStarted(Activity activity)
		{
			Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
		}

		public void OnActivityStopped(Activity activity)
		{

		}

		private bool DetectEmulator()
		{
			var rating = 0;
			// Each matching build marker adds one point; any single match counts as an emulator.
			if (Build.Display.ToLowerInvariant().Contains("xamarin"))
			{
				rating++;
			}
			// Unlike the Display check, this comparison is case-sensitive.
			if (Build.Hardware.Contains("vsemu"))
			{
				rating++;
			}

			return rating > 0;
		}
	}
}
