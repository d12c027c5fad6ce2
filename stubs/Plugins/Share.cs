// Stand-in for the Plugin.Share package: what the app shares is recorded in CrossShare.Shared
// (for tests to read) and printed to the console, as the share sheet would pass it on.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
	public class ShareMessage
	{
		public string Title { get; set; }
		public string Text { get; set; }
		public string Url { get; set; }
	}

	public class ShareOptions
	{
	}


	public interface IShare
	{
		Task<bool> Share(ShareMessage message, ShareOptions options = null);
	}
}

namespace Plugin.Share
{
	public static class CrossShare
	{
		static readonly IShare _current = new ShareImplementation();

		public static IShare Current
		{
			get { return _current; }
		}

		// Everything shared so far, oldest first. Lock on it to read while the app runs.
		public static readonly List<ShareMessage> Shared = new List<ShareMessage>();
	}

	public class ShareImplementation : IShare
	{
		public Task<bool> Share(ShareMessage message, ShareOptions options = null)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			lock (CrossShare.Shared)
			{
				CrossShare.Shared.Add(message);
			}
			Console.WriteLine("[share] title={0} text={1} url={2}", message.Title, message.Text, message.Url);
			return Task.FromResult(true);
		}
	}
}
