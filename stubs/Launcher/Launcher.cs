// Stand-in for the host that launches an Android app (the launcher and Android's process start):
// it reads the head's [Application] and its [Activity(MainLauncher = true)] as Android reads the
// manifest, starts a process for the app (a main thread with its loop), creates the application
// and starts the launcher activity, then runs the main loop until it is stopped. The device prints
// each screen through Screen.Printed.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace Seldania.Host
{
	public static class Launcher
	{
		const string HeadAssembly = "Seldania.Android";

		static int Main(string[] args)
		{
			Screen.Printed += Console.WriteLine;
			var app = Start();
			Console.CancelKeyPress += (sender, e) =>
			{
				e.Cancel = true;
				app.Stop();
			};
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
			{
				context.Cancel = true;
				app.Stop();
			}))
			{
				app.WaitForExit(Timeout.InfiniteTimeSpan);
			}
			return app.Crash == null ? 0 : 1;
		}

		// Starts the app on its own main thread and returns once its application is created and
		// its launcher activity is on the way. One app runs at a time; start the next after Stop.
		public static RunningApp Start()
		{
			var head = Assembly.Load(new AssemblyName(HeadAssembly));
			var applicationType = head.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
			var launcherActivity = head.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			return new RunningApp(applicationType, launcherActivity);
		}
	}

	public sealed class RunningApp
	{
		readonly ManualResetEventSlim _started = new ManualResetEventSlim();
		readonly ManualResetEventSlim _exited = new ManualResetEventSlim();
		Looper _looper;

		internal RunningApp(Type applicationType, Type launcherActivity)
		{
			var thread = new Thread(() => Run(applicationType, launcherActivity)) { Name = "main", IsBackground = true };
			thread.Start();
			_started.Wait();
		}


		// The exception that ended the main loop, as an uncaught exception ends an Android app.
		public Exception Crash { get; private set; }


		void Run(Type applicationType, Type launcherActivity)
		{
			try
			{
				Looper.PrepareMainLooper();
				_looper = Looper.MainLooper;
				var application = (Android.App.Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
				ActivityThread.Attach(application);
				application.OnCreate();
				application.StartActivity(launcherActivity);

				_started.Set();
				Looper.Loop();
			}
			catch (Exception e)
			{
				Crash = e;
				Screen.Print("FATAL EXCEPTION: main" + Environment.NewLine + e);
			}
			finally
			{
				_started.Set();
				_exited.Set();
			}
		}

		// The user leaves the app (its activity pauses and stops, so the app sleeps), then its
		// process ends.
		public void Stop()
		{
			if (_looper == null)
				return;
			new Handler(_looper).Post(() =>
			{
				ActivityThread.MoveToBackground();
				_looper.Quit();
			});
			_exited.Wait();
		}

		public bool WaitForExit(TimeSpan timeout)
		{
			return _exited.Wait(timeout);
		}
	}
}
