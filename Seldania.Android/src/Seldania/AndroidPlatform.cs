/*
 * The app's build number as the package manager reports it (the manifest's versionCode), its
 * console (the Android log) and ending its process.
 */
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.AndroidPlatform))]
namespace Seldania
{
	public class AndroidPlatform : IPlatform
	{
		public string GetBuildNumber()
		{
			var context = Application.Context;
			return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionCode.ToString();
		}

		public void WriteConsole(string text)
		{
			Android.Util.Log.Debug("Seldania", text);
		}

		public void KillApp()
		{
			Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
		}
	}
}
