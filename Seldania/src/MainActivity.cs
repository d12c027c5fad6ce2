/*
 * Hosts the Xamarin.Forms app in a single portrait activity. OnCreate sets the layout resources,
 * initialises Forms and each plugin, loads App, then starts push setup and adjusts the window.
 * Permission results go to the permissions plugin, and activity results go to the in-app billing
 * plugin. During touch dispatch the focused view is hidden from CurrentFocus when it sits inside a
 * ChatEntryRenderer; a flag shared by DispatchTouchEvent and the CurrentFocus override does this.
 */
using System.Net.Http;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using CarouselView.FormsPlugin.Android;
using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Plugin.Geolocator;
using Plugin.InAppBilling;
using Plugin.Permissions;
using SlideOverKit.Droid;
using XamSvg.Droid;
using XamSvg.Shared;
using XamSvg.XamForms.Droid;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Platform.Android;
using MR.Gestures.Android;
using Android.Gms.Ads;

namespace Seldania
{
    /// <summary>
    /// SingleTask keeps one instance of the activity. Orientation and screen-size changes are
    /// handled without recreating it, so OnCreate does not run again for them.
    /// </summary>
    [Activity(Label = "Seldania", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme",
              MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait,
              ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize,
              LaunchMode = LaunchMode.SingleTask)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Both layout resources must be set before base.OnCreate, which uses them for the tab
            // bar and toolbar.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;
            base.OnCreate(bundle);
            // Forms must be initialised before the carousel and SVG renderers are set up and
            // before LoadApplication.
            Xamarin.Forms.Forms.Init(this, bundle);
            CarouselViewRenderer.Init();
            InitHockeyApp();
            // Localization is set up before App is constructed, so its pages can use it from the
            // start.
            App.InitLocalization();
            InitSVG();
            InitGoogleAdMob();
            MR.Gestures.Android.Settings.LicenseKey = "YOUR_MR_GESTURES_LICENSE_KEY";
            // Constructing App sets Application.Current, which SetWindowSoftInputModeAdjustResize
            // reads, so that call must stay after this line.
            var app = new App();
            app.Init(new Http());
            LoadApplication(app);
            DependencyService.Get<IOneSignal>().Start();
            SetWindowSoftInputModeAdjustResize();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Results are passed only to the permissions plugin; the base implementation is not
            // called.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The billing plugin gets every activity result after base has handled it, which lets
            // purchase flows finish.
            Plugin.InAppBilling.InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }

        private void InitGoogleAdMob()
        {
            MobileAds.Initialize(ApplicationContext, "YOUR_ADMOB_APP_ID");
        }

        private void InitSVG()
        {
            SvgImageRenderer.InitializeForms();
            XamSvg.Shared.Config.ResourceAssembly = typeof(App).GetTypeInfo().Assembly;
        }

        private void InitHockeyApp()
        {
            CrashManager.Register(this, "YOUR_HOCKEYAPP_APP_ID", new HockeyAppCrashManagerListener());
        }

        /// <summary>
        /// Makes the crash manager upload reports without asking, with device and thread details
        /// attached.
        /// </summary>
        private class HockeyAppCrashManagerListener : CrashManagerListener
        {
            public override bool ShouldAutoUploadCrashes()
            {
                return true;
            }

            public override bool IncludeDeviceData()
            {
                return true;
            }

            public override bool IncludeThreadDetails()
            {
                return true;
            }

            public override string UserID
            {
                get
                {
                    // This is null when the state has no user, and then reports carry no user id.
                    return App.ServiceLocator.State.User?.Id;
                }
            }
        }

        /// <summary>
        /// True only while base.DispatchTouchEvent handles a touch that came while a view inside a
        /// ChatEntryRenderer had focus. The CurrentFocus override reads it.
        /// </summary>
        bool _lieAboutCurrentFocus;

        public override bool DispatchTouchEvent(MotionEvent ev)
        {
            var focus = CurrentFocus;
            bool isCustomRendererEntry = focus != null && focus.Parent is ChatEntryRenderer;
            _lieAboutCurrentFocus = isCustomRendererEntry;

            var ret = base.DispatchTouchEvent(ev);
            // Cleared right after dispatch, so later reads of CurrentFocus return the real focused
            // view.
            _lieAboutCurrentFocus = false;
            return ret;
        }

        /// <summary>
        /// Returns null during a flagged dispatch, so code that reads focus inside the base touch
        /// handling sees no focused view. Otherwise it defers to base.
        /// </summary>
        public override Android.Views.View CurrentFocus
        {
            get
            {
                if (_lieAboutCurrentFocus)
                {
                    return null;
                }
                else
                {
                    return base.CurrentFocus;
                }
            }
        }

        private void SetWindowSoftInputModeAdjustResize()
        {
            // Changing the status bar colour needs API level 21 or higher.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                this.Window.DecorView.SystemUiVisibility = Android.Views.StatusBarVisibility.Visible;
                // Sets a non-public int field of FormsAppCompatActivity to zero through
                // reflection. This depends on that field existing under exactly this name.
                typeof(Xamarin.Forms.Platform.Android.FormsAppCompatActivity).GetField("_statusBarHeight", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(this, 0);
                this.Window.SetStatusBarColor(App.DarkerPrimaryColor.ToAndroid());

            }
            // With Resize, the window shrinks to fit when the soft keyboard opens.
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
        }
    }
}
