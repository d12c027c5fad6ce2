/*
 * The launcher activity shows the splash theme and immediately starts MainActivity. NoHistory
 * keeps it out of the back stack.
 */
using Android.App;
using Android.OS;

namespace Seldania
{
	[Activity(Label = "@string/app_name", Theme = "@style/SplashTheme", MainLauncher = true, NoHistory = true)]
	public class SplashActivity : Activity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			StartActivity(typeof(MainActivity));
		}
	}
}
