// Stand-in for Mono.Android's Android.OS and Android.Runtime: the main thread's message loop
// (Looper, Handler, and the SynchronizationContext Xamarin.Android installs on it), Bundle, Build,
// Process, and the runtime attributes and resource-id plumbing the generated code uses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Android.App;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		[ThreadStatic]
		static Looper t_looper;

		static readonly Stopwatch s_clock = Stopwatch.StartNew();

		// Ordered by due time, then by posting order.
		readonly List<(long When, long Seq, Action Action)> _queue = new List<(long, long, Action)>();
		long _seq;
		bool _quit;

		Looper()
		{
		}

		public static Looper MainLooper { get; private set; }


		public static Looper MyLooper()
		{
			return t_looper;
		}

		public static void Prepare()
		{
			if (t_looper != null)
				throw new InvalidOperationException("Only one Looper may be created per thread");
			t_looper = new Looper();
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(t_looper));
		}

		public static void PrepareMainLooper()
		{
			Prepare();
			MainLooper = t_looper;
		}

		// Runs the messages of this thread's looper until Quit; an exception thrown by a message
		// leaves the loop, as an uncaught exception ends an Android app.
		public static void Loop()
		{
			var looper = t_looper ?? throw new InvalidOperationException("No Looper; Looper.Prepare() wasn't called on this thread.");
			try
			{
				while (true)
				{
					Action next;
					lock (looper._queue)
					{
						while (true)
						{
							if (looper._quit)
								return;
							var now = s_clock.ElapsedMilliseconds;
							if (looper._queue.Count > 0 && looper._queue[0].When <= now)
							{
								next = looper._queue[0].Action;
								looper._queue.RemoveAt(0);
								break;
							}
							Monitor.Wait(looper._queue, looper._queue.Count > 0 ? (int)Math.Max(1, looper._queue[0].When - now) : Timeout.Infinite);
						}
					}
					next();
				}
			}
			finally
			{
				// Unlike Android, where the thread keeps its looper after Loop returns, the looper
				// and the thread's SynchronizationContext are dropped here, so Prepare can run on
				// this thread again.
				looper.Quit();
				t_looper = null;
				SynchronizationContext.SetSynchronizationContext(null);
			}
		}

		public void Quit()
		{
			lock (_queue)
			{
				_quit = true;
				_queue.Clear();
				Monitor.PulseAll(_queue);
			}
		}

		internal bool Enqueue(Action action, long delayMillis, bool atFront)
		{
			lock (_queue)
			{
				if (_quit)
					return false;
				var when = atFront ? long.MinValue : s_clock.ElapsedMilliseconds + Math.Max(0, delayMillis);
				var seq = _seq++;
				var i = _queue.FindIndex(m => m.When > when);
				_queue.Insert(i < 0 ? _queue.Count : i, (when, seq, action));
				Monitor.PulseAll(_queue);
				return true;
			}
		}
	}

	sealed class LooperSynchronizationContext : SynchronizationContext
	{
		readonly Looper _looper;

		public LooperSynchronizationContext(Looper looper)
		{
			_looper = looper;
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			_looper.Enqueue(() => d(state), 0, false);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Looper.MyLooper() == _looper)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				Exception error = null;
				if (!_looper.Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, 0, false))
					throw new InvalidOperationException("The looper has quit");
				done.Wait();
				if (error != null)
					throw error;
			}
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}
	}

	public class Handler : Java.Lang.Object
	{
		/// <summary>
		/// A thread with no looper of its own gets the main looper here, where Android's
		/// constructor throws with this message.
		/// </summary>
		public Handler()
			: this(Looper.MyLooper() ?? Looper.MainLooper ?? throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()"))
		{
		}

		public Handler(Looper looper)
		{
			Looper = looper;
		}

		public Looper Looper { get; }

		public bool Post(Action action)
		{
			return Looper.Enqueue(action, 0, false);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			return Looper.Enqueue(action, delayMillis, false);
		}

		public bool PostAtFrontOfQueue(Action action)
		{
			return Looper.Enqueue(action, 0, true);
		}
	}

	public sealed class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		P = 28
	}

	// A phone on Android 9, not an emulator.
	public static class Build
	{
		public static string Display { get; } = "PQ3A.190801.002";
		public static string Hardware { get; } = "standin";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt { get; } = BuildVersionCodes.P;
		}
	}

	public static class Process
	{
		public static int MyPid()
		{
			return Environment.ProcessId;
		}

		// Ending the app's own process ends the app: its main loop stops.
		public static void KillProcess(int pid)
		{
			// Any other pid is ignored here, where Android sends that process the kill signal.
			if (pid == MyPid())
				ActivityThread.Kill();
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
		}

	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	// Names the app's generated Resource class (Resource.designer.cs).

	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }
		public bool IsApplication { get; set; }
	}

	public static class ResourceIdManager
	{
		static bool s_idsUpdated;

		// Lets the application's Resource class fix up the ids of the libraries it includes.
		public static void UpdateIdValues()
		{
			if (s_idsUpdated)
				return;
			s_idsUpdated = true;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
				if (designer != null && designer.IsApplication)
					assembly.GetType(designer.FullName)?.GetMethod("UpdateIdValues")?.Invoke(null, null);
			}
		}
	}
}
