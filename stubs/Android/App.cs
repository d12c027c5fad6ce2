// Stand-in for Mono.Android's Android.App and Android.Content (+ .PM, .Res): activities and the
// application with their life cycle, the package manager reading the app's AndroidManifest.xml,
// and ActivityThread, the device's part that starts activities on the main loop and moves them
// through create, start, resume, pause, stop and destroy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public Context ApplicationContext
		{
			get { return ActivityThread.Application; }
		}

		public string PackageName
		{
			get { return PackageManager.Manifest.Attribute("package")?.Value; }
		}

		public PackageManager PackageManager { get; } = new PackageManager();

		public void StartActivity(Type type)
		{
			ActivityThread.StartActivity(type);
		}

		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs)
		{
			return new TypedArray();
		}
	}

	public class Intent : Java.Lang.Object
	{
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Portrait = 1
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024
	}

	public enum LaunchMode
	{
		SingleTask = 2
	}

	public enum Permission
	{
	}

	[Flags]
	public enum PackageInfoFlags
	{
	}

	public class PackageInfo : Java.Lang.Object
	{
		public int VersionCode { get; internal set; }
	}

	// Answers from the installed app's manifest: AndroidManifest.xml beside the app's assembly.
	public class PackageManager : Java.Lang.Object
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		internal XElement Manifest
		{
			get
			{
				var dir = Path.GetDirectoryName(ActivityThread.Application.GetType().Assembly.Location);
				return XDocument.Load(Path.Combine(dir, "AndroidManifest.xml")).Root;
			}
		}

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var manifest = Manifest;
			if (manifest.Attribute("package")?.Value != packageName)
				throw new InvalidOperationException("NameNotFoundException: " + packageName);
			return new PackageInfo
			{
				VersionCode = int.Parse(manifest.Attribute(AndroidNs + "versionCode")?.Value ?? "0")
			};
		}
	}
}

namespace Android.Content.Res
{
	// The styled attributes of a view made in code: none are set, so each read gives its default.
	public class TypedArray : Java.Lang.Object
	{
		public int GetResourceId(int index, int defValue)
		{
			return defValue;
		}

		public string GetString(int index)
		{
			return null;
		}

		public bool GetBoolean(int index, bool defValue)
		{
			return defValue;
		}

		public int GetInteger(int index, int defValue)
		{
			return defValue;
		}

		public void Recycle()
		{
		}
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public bool NoHistory { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
	}

	public enum Result
	{
	}

	public class Application : Context
	{
		readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

		public Application(IntPtr javaReference, JniHandleOwnership transfer)
		{
		}

		public static Context Context
		{
			get { return ActivityThread.Application; }
		}

		public virtual void OnCreate()
		{
		}

		public virtual void OnTerminate()
		{
		}

		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			_callbacks.Add(callback);
		}

		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
		{
			_callbacks.Remove(callback);
		}

		internal IActivityLifecycleCallbacks[] Callbacks
		{
			get { return _callbacks.ToArray(); }
		}

		public interface IActivityLifecycleCallbacks
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}
	}

	public class Activity : Context
	{
		View _focus;

		public Activity()
		{
			Window = new Window(this);
		}

		public Window Window { get; }

		public virtual View CurrentFocus
		{
			get { return _focus; }
		}

		internal void SetFocus(View view)
		{
			_focus = view;
		}

		protected internal virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected internal virtual void OnStart()
		{
		}

		protected internal virtual void OnRestart()
		{
		}

		protected internal virtual void OnResume()
		{
		}

		protected internal virtual void OnPause()
		{
		}

		protected internal virtual void OnStop()
		{
		}

		protected internal virtual void OnDestroy()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
		}

		public virtual bool DispatchTouchEvent(MotionEvent ev)
		{
			return false;
		}
	}

	// The device's side of the app's process: the application object, the activity stack, and the
	// moves of an activity through its life cycle, each on the main loop.
	public static class ActivityThread
	{
		static readonly List<Activity> s_stack = new List<Activity>();

		public static Application Application { get; private set; }

		// The activity in front, if any.
		public static Activity Current
		{
			get { return s_stack.LastOrDefault(); }
		}

		// A new process for the app: no activity yet, and the app's personal folder inside the
		// device's storage (HOME), which Android always gives an app.
		public static void Attach(Application application)
		{
			Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
			s_stack.Clear();
			Application = application;
			Xamarin.Forms.Platform.Android.Platform.ResetProcess();
		}

		// Android opens the new activity before it stops the one it covers; an activity declared
		// NoHistory is then destroyed.
		public static void StartActivity(Type type)
		{
			new Handler(Looper.MainLooper).Post(() =>
			{
				var previous = Current;
				if (previous != null)
					Pause(previous);
				var activity = (Activity)Activator.CreateInstance(type);
				s_stack.Add(activity);
				activity.OnCreate(null);
				Dispatch(c => c.OnActivityCreated(activity, null));
				Start(activity);
				Resume(activity);
				if (previous != null)
				{
					Stop(previous);
					if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
						Destroy(previous);
				}
			});
		}

		// The app goes to the background (the user switched away): its activity pauses and stops.
		public static void MoveToBackground()
		{
			var activity = Current;
			if (activity == null)
				return;
			Pause(activity);
			Stop(activity);
		}

		// The app comes back to the foreground: its activity restarts.
		public static void MoveToForeground()
		{
			var activity = Current;
			if (activity == null)
				return;
			activity.OnRestart();
			Start(activity);
			Resume(activity);
		}

		internal static void Kill()
		{
			Log.Info("ActivityManager", "Process " + Environment.ProcessId + " killed");
			Looper.MainLooper?.Quit();
		}

		static void Start(Activity activity)
		{
			activity.OnStart();
			Dispatch(c => c.OnActivityStarted(activity));
		}

		static void Resume(Activity activity)
		{
			activity.OnResume();
			Dispatch(c => c.OnActivityResumed(activity));
		}

		static void Pause(Activity activity)
		{
			activity.OnPause();
			Dispatch(c => c.OnActivityPaused(activity));
		}

		static void Stop(Activity activity)
		{
			activity.OnStop();
			Dispatch(c => c.OnActivityStopped(activity));
		}

		static void Destroy(Activity activity)
		{
			activity.OnDestroy();
			Dispatch(c => c.OnActivityDestroyed(activity));
			s_stack.Remove(activity);
		}

		static void Dispatch(Action<Application.IActivityLifecycleCallbacks> call)
		{
			foreach (var callback in Application.Callbacks)
				call(callback);
		}
	}
}
