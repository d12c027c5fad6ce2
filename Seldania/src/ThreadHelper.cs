/*
 * Keyed locks that keep a tap from running its work twice at once, and main-thread dispatch that
 * logs what the action throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Seldania
{
	public static class ThreadHelper
	{
		static readonly HashSet<string> _locks = new HashSet<string>();

		/// <summary>
		/// True when the key was free and is now held; false while another holder has it.
		/// </summary>
		public static bool TryAcquireLock(string key)
		{
			lock (_locks)
				return _locks.Add(key);
		}

		public static void ReleaseLock(string key)
		{
			lock (_locks)
				_locks.Remove(key);
		}

		/// <summary>
		/// Runs the work unless a run under the same key is still under way; then it is skipped.
		/// </summary>
		public static async Task RunAtomic(string key, Func<Task> work)
		{
			if (!TryAcquireLock(key))
				return;
			try
			{
				await work();
			}
			finally
			{
				ReleaseLock(key);
			}
		}

		/// <summary>
		/// A silent call logs what the action throws and goes on; otherwise it is thrown on the
		/// main thread.
		/// </summary>
		public static void BeginInvokeOnMainThread(Action action, bool silent = true)
		{
			App.UIDispatcher.Dispatch(() =>
			{
				try
				{
					action();
				}
				catch (Exception e) when (silent)
				{
					App.ServiceLocator.Logger.LogException(e, "ThreadHelper.BeginInvokeOnMainThread");
				}
			});
		}
	}
}
