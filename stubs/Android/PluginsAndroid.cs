// Stand-in for the Android parts of the plugins the head starts: Plugin.Permissions
// (PermissionsImplementation), Plugin.InAppBilling (billing answers unpaid), Plugin.CurrentActivity,
// CarouselView.FormsPlugin.Android, MR.Gestures.Android, SlideOverKit.Droid, XamSvg.Droid and
// XamSvg.XamForms.Droid.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;

namespace Plugin.Permissions
{
	// Receives the answers to the device's permission dialogs; the stand-in device asks none, so
	// answers only come from a test, and are printed.
	public class PermissionsImplementation
	{
		public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

		public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			for (int i = 0; i < permissions.Length && i < grantResults.Length; i++)
				Screen.Print("permission " + permissions[i] + ": " + grantResults[i]);
		}
	}
}

namespace Plugin.InAppBilling
{
	public class InAppBillingImplementation
	{
		// Google Play's answer to a purchase flow. No purchase is ever paid on this device.
		public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
		{
			Screen.Print("billing: request " + requestCode + " answered unpaid");
		}
	}
}

namespace Plugin.CurrentActivity
{
	public interface ICurrentActivity
	{
		Activity Activity { get; set; }
	}

	public static class CrossCurrentActivity
	{
		public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
	}

	public class CurrentActivityImplementation : ICurrentActivity
	{
		public Activity Activity { get; set; }
	}
}

namespace CarouselView.FormsPlugin.Android
{
	public class CarouselViewRenderer
	{
		public static void Init()
		{
		}
	}
}

namespace MR.Gestures.Android
{
	public static class Settings
	{
		public static string LicenseKey { get; set; }
	}
}

namespace SlideOverKit.Droid
{
	public class MenuContainerPageDroidRenderer
	{
	}
}

namespace XamSvg.Droid
{
	public static class SvgDroid
	{
	}
}

namespace XamSvg.XamForms.Droid
{
	public class SvgImageRenderer
	{
		public static void InitializeForms()
		{
		}
	}
}
