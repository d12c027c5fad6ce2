/*
 * Android application object for the whole process. Its constructor computes the static IsEmulator
 * flag once, and OnCreate registers for activity lifecycle callbacks and sets up the Facebook SDK
 * and its app events logger. The created, started and resumed callbacks keep CrossCurrentActivity
 * pointing at the latest activity, so plugins can reach it; the other callbacks do nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Com.OneSignal;
using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using Seldania.Localization;
using Plugin.CurrentActivity;
using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;

namespace Seldania
{
    [Application]
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Set once in the constructor, before OnCreate runs; only this class can write it.
        /// </summary>
        public static bool IsEmulator { get; private set; }

        /// <summary>
        /// The Xamarin.Android runtime uses this handle-based constructor to create the managed
        /// object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
            IsEmulator = DetectEmulator(false);
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Registering this instance sends every activity's lifecycle events to the callback
            // methods below.
            RegisterActivityLifecycleCallbacks(this);            
            // The SDK is initialised before ActivateApp and NewLogger, which depend on it.
            InitFacebook();
            AppEventsLogger.ActivateApp(this);
            // The logger is kept in a static property so the rest of the app can log events
            // through it.
            FacebookAnalytics.AppEventsLogger = AppEventsLogger.NewLogger(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();

            // Undoes the registration made in OnCreate.
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // The created, started and resumed callbacks all set the current activity, so it
            // follows whichever activity most recently reached one of these states.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
            // Noop
        }

        public void OnActivityPaused(Activity activity)
        {
            // Noop
        }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
            // Noop
        }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
            // Noop
        }

        private void InitFacebook()
        {
            FacebookSdk.SdkInitialize(ApplicationContext);
        }

        /// <summary>
        /// Scores the device: each matching sign adds one to rating, and any nonzero rating returns
        /// true. The constructor always passes false, so the operator-name and "andy" checks are
        /// skipped. Example: if Build.Hardware contains "ranchu" and nothing else matches, rating
        /// is 1 and the result is true.
        /// </summary>
        bool DetectEmulator(bool licensedPlayers = false)
        {
            int rating = 0;

            try
            {
                TelephonyManager telephonyManager = (TelephonyManager)GetSystemService(Context.TelephonyService);
                string networkOperator = "";
                // If reading the operator throws, that counts as one sign. The string is left
                // empty so the Contains check below still works.
                try
                {
                    networkOperator = telephonyManager.NetworkOperator;
                    if (licensedPlayers && telephonyManager.NetworkOperatorName == "T-Mobile")
                    {
                        if (Build.Radio == "unknown" &&
                           Build.Serial == "unknown" && Build.Manufacturer == "samsung")
                            rating++;
                    }
                }
                catch
                {
                    networkOperator = "";
                    rating++;
                }

                // An operator string that contains "Android" counts as one sign.
                if (networkOperator.Contains("Android"))
                    rating++;
            }
            catch
            {
                // A failed service lookup or cast also counts as one sign.
                rating++;
            }


            if (licensedPlayers)
            {
                if (Build.Display.Contains("andy") || Build.Hardware.Contains("andy"))
                    rating++;
            }

            // Hardware and Host are compared case-sensitively; Display and Manufacturer are
            // lowercased first where noted.
            if (Build.Hardware.Contains("goldfish"))
                rating++;

            if (Build.Display.ToLowerInvariant().Contains("xamarin"))
                rating++;

            if (Build.Hardware.Contains("vsemu"))
                rating++;

            if (Build.Hardware.Contains("ranchu"))
                rating++;

            if (Build.Host.Contains("genymobile") || Build.Manufacturer.ToLowerInvariant().Contains("genymotion"))
                rating++;

            // Both substrings must be present for this sign to count.
            if (Build.Hardware.Contains("vbox") && Build.Hardware.Contains("86"))
                rating++;

            return (rating > 0);

        }
    }
}
