// Starts the app as the launcher does, against the server stand-in on a free loopback port, and
// acts as a user would: taps, typed text, answered dialogs. The other users of a test are Peers,
// plain HTTP clients of the same server.
extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldania.Host;
using server::Seldania.Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seldania.Tests
{
	public sealed class TestApp : IAsyncDisposable
	{
		public SeldaniaServer Server { get; private set; }
		public RunningApp App { get; private set; }
		public string Folder { get; } = Path.Combine(Path.GetTempPath(), "seldania-test-" + Guid.NewGuid().ToString("N"));

		static readonly string[] Settings = { "SELDANIA_BASE_URL", "SELDANIA_SETTINGS_DIR", "HOME", "SELDANIA_POSITION", "SELDANIA_PICTURE", "SELDANIA_DENIED_PERMISSIONS", "SELDANIA_PLACE" };

		/// <summary>
		/// A server, and the app installed anew; with a peer, the app starts logged in as it.
		/// </summary>
		public static async Task<TestApp> StartAsync(Action<ServerOptions> configure = null, Func<TestApp, Task<Peer>> loggedInAs = null)
		{
			var test = new TestApp();
			var options = new ServerOptions { PhotoApprovalSeconds = 0, ChatMinutes = 120 };
			configure?.Invoke(options);
			test.Server = await SeldaniaServer.StartAsync(0, options);
			Environment.SetEnvironmentVariable("SELDANIA_BASE_URL", test.Server.BaseUrl);
			Environment.SetEnvironmentVariable("SELDANIA_SETTINGS_DIR", Path.Combine(test.Folder, "settings"));
			Environment.SetEnvironmentVariable("HOME", Path.Combine(test.Folder, "home"));
			Environment.SetEnvironmentVariable("SELDANIA_POSITION", "45.46,9.19");
			if (loggedInAs != null)
			{
				var peer = await loggedInAs(test);
				Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("SecureStore.Token", peer.Token);
				// The waits of the configuration that the peer's earlier login stored, so the
				// first syncs do not wait the built-in minutes for the refresh to land.
				var configuration = await peer.CallAsync("GET", "/api/v1/configuration/");
				foreach (var wait in new[] { "RandomMinWaitLong", "RandomMaxWaitLong" })
					Plugin.Settings.CrossSettings.Current.AddOrUpdateValue(wait, (int)configuration[wait]);
			}
			Screen.Printed += test.Print;
			test.App = Launcher.Start();
			return test;
		}

		public void Restart()
		{
			App.Stop();
			App = Launcher.Start();
		}

		readonly List<string> _printed = new List<string>();

		void Print(string line)
		{
			lock (_printed)
				_printed.Add(line);
		}

		/// <summary>
		/// What the device printed (screens, dialogs, its log), last lines last.
		/// </summary>
		public string Printed(int last = 30)
		{
			lock (_printed)
				return string.Join(Environment.NewLine, _printed.Skip(Math.Max(0, _printed.Count - last)));
		}

		public async ValueTask DisposeAsync()
		{
			Screen.Printed -= Print;
			App?.Stop();
			if (Server != null)
				await Server.DisposeAsync();
			foreach (var name in Settings)
				Environment.SetEnvironmentVariable(name, null);
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}

		public Peer NewPeer(string name = "Anna", Gender gender = Gender.Female, FilterGender filter = FilterGender.Both)
		{
			return new Peer(Server.BaseUrl, name, gender, filter);
		}

		// --- the main thread ---

		[ThreadStatic]
		static bool _onMain;

		public T OnMain<T>(Func<T> action)
		{
			if (_onMain)
				return action();
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
			{
				_onMain = true;
				try { done.SetResult(action()); }
				catch (Exception e) { done.SetException(e); }
				finally { _onMain = false; }
			});
			if (!done.Task.Wait(TimeSpan.FromSeconds(20)))
				throw new TimeoutException("The main thread did not answer.");
			return done.Task.Result;
		}

		public void OnMain(Action action)
		{
			OnMain(() => { action(); return true; });
		}

		/// <summary>
		/// Polls on the main thread until the probe answers something (not null, not false).
		/// </summary>
		public T WaitFor<T>(Func<T> probe, string what, double seconds = 20)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (true)
			{
				if (App.Crash != null)
					throw new Exception("The app crashed.", App.Crash);
				var value = OnMain(probe);
				if (value != null && !Equals(value, false))
					return value;
				if (DateTime.UtcNow > end)
					throw new TimeoutException("Waited in vain for " + what + ". Screen: " + string.Join(" / ", Screen.Pages.Select(p => p.GetType().Name)) + "; dialogs: " + string.Join(" / ", Screen.Dialogs) + Environment.NewLine + Printed());
				System.Threading.Thread.Sleep(100);
			}
		}

		public TPage WaitForPage<TPage>(double seconds = 20) where TPage : Page
		{
			return WaitFor(() => Screen.Pages.LastOrDefault() as TPage, typeof(TPage).Name, seconds);
		}

		public Dialog WaitForDialog(string text, double seconds = 20)
		{
			return WaitFor(() => Screen.Dialogs.FirstOrDefault(d => (d.Title + " " + d.Message + " " + string.Join(" ", d.Buttons)).Contains(text)), "a dialog with \"" + text + "\"", seconds);
		}

		// --- acting on the screen ---

		public static IEnumerable<Element> Descendants(Element root)
		{
			foreach (var child in ((IElementController)root).LogicalChildren)
			{
				yield return child;
				foreach (var grandChild in Descendants(child))
					yield return grandChild;
			}
		}

		public T Named<T>(Element root, string name) where T : Element
		{
			return OnMain(() => root.FindByName<T>(name) ?? Descendants(root).OfType<T>().FirstOrDefault(e => e.StyleId == name));
		}

		/// <summary>
		/// The button or label showing the text (its tap target).
		/// </summary>
		public View WithText(Element root, string text)
		{
			return WaitFor(() => Descendants(root).OfType<View>().FirstOrDefault(v => v.IsVisible && (v is Button b && b.Text == text || v is Label l && l.Text == text)), "\"" + text + "\"");
		}

		/// <summary>
		/// The device's web view that shows the page's HybridWebView.
		/// </summary>
		public Android.Webkit.WebView WebView(Page page)
		{
			return WaitFor(() => Platform.GetRenderer(Descendants(page).OfType<HybridWebView>().Single()) is HybridWebViewRenderer r ? r.Control : null, "the web view");
		}

		public void Tap(View view)
		{
			OnMain(() =>
			{
				if (view is Button button)
				{
					((IButtonController)button).SendClicked();
					return;
				}
				// The tap lands on the view or the nearest parent that listens for taps.
				for (Element e = view; e != null; e = e.Parent)
				{
					var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
					if (taps != null && taps.Count > 0)
					{
						var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
						foreach (var tap in taps)
							send.Invoke(tap, new object[] { e });
						return;
					}
				}
				throw new InvalidOperationException(view + " does not take taps.");
			});
		}

		public void Tap(Element root, string text)
		{
			Tap(WithText(root, text));
		}

		public void TapButton(Page page, string text)
		{
			Tap(WaitFor(() => Descendants(page).OfType<Button>().FirstOrDefault(b => b.IsVisible && b.Text == text), text));
		}

		/// <summary>
		/// The logged-in user waits on the chat page until the peer asks for a chat too.
		/// </summary>
		public async Task<ChatPage> OpenChatAsync(Peer peer)
		{
			var page = WaitForPage<ChatPage>();
			await peer.RequestChatAsync();
			WaitFor(() => Named<ChatView>(page, "panelChat").IsVisible, "the chat panel");
			return page;
		}

		/// <summary>
		/// The text of each cell of the message list, as the list makes them from its items.
		/// </summary>
		public string[] ShownMessages(Page page, string panel = "panelChat")
		{
			var list = Named<ListView>(Named<ChatView>(page, panel), "lstMessages");
			return OnMain(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems
				.Select(cell => string.Join(" ", Descendants(cell).OfType<Label>().Select(l => l.FormattedText?.ToString() ?? l.Text)))
				.ToArray());
		}

		/// <summary>
		/// Types into the native field of the Entry, as the keyboard does.
		/// </summary>
		public void Type(Entry entry, string text)
		{
			OnMain(() =>
			{
				var native = (Android.Widget.EditText)((dynamic)Platform.GetRenderer(entry)).Control;
				native.Text = text;
				native.SetSelection(text.Length);
			});
		}

		public void Complete(Entry entry)
		{
			OnMain(() => ((IEntryController)entry).SendCompleted());
		}

		public void Answer(string dialogText, string button)
		{
			WaitForDialog(dialogText).Answer(button);
		}
	}

	/// <summary>
	/// Another user of the server, acting through its HTTP API as its own app would.
	/// </summary>
	public sealed class Peer
	{
		static readonly HttpClient Http = new HttpClient();
		readonly string _baseUrl;

		public string Email { get; }
		public string Password { get; } = "password1";
		public string Name { get; }
		public string Id { get; private set; }
		public string Token { get; private set; }
		public Gender Gender { get; }
		public FilterGender Filter { get; }

		public Peer(string baseUrl, string name, Gender gender, FilterGender filter)
		{
			_baseUrl = baseUrl;
			Name = name;
			Gender = gender;
			Filter = filter;
			Email = name.ToLowerInvariant() + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@mail.test";
		}

		public async Task<Peer> RegisterAsync(bool withPhoto = true)
		{
			Id = (string)await CallAsync(HttpMethod.Post, "/api/v1/user/me/", new
			{
				Email, Password, Name, Gender, BirthDate = new DateTime(1995, 5, 5),
				FilterGender = Filter, FilterAgeMin = 18, FilterAgeMax = 60
			}, "12abc");
			Token = (string)(await CallAsync(HttpMethod.Post, "/api/v1/user/verify/?platform=1&version=1", Id, "12abc"))["Token"];
			if (withPhoto)
				await CallAsync(HttpMethod.Post, "/api/v1/user/myphoto/", Pictures.JpegBase64(40, 30));
			return this;
		}

		public Task<JToken> CallAsync(string method, string path, object body = null)
		{
			return CallAsync(new HttpMethod(method), path, body);
		}

		public async Task<JToken> CallAsync(HttpMethod method, string path, object body = null, string signature = null)
		{
			var request = new HttpRequestMessage(method, _baseUrl + path);
			if (Token != null)
				request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Token);
			if (signature != null)
				request.Headers.Add("X-Signature", signature);
			if (body != null)
				request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
			var response = await Http.SendAsync(request);
			var text = await response.Content.ReadAsStringAsync();
			if (!response.IsSuccessStatusCode)
				throw new HttpRequestException(method + " " + path + ": " + (int)response.StatusCode + " " + text, null, response.StatusCode);
			return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
		}

		public Task RequestChatAsync()
		{
			return CallAsync(HttpMethod.Get, "/api/v1/chat/request/");
		}

		public Task<JToken> SyncAsync()
		{
			return CallAsync(HttpMethod.Post, "/api/v1/sync/", new { ChatStates = (object)null });
		}

		public Task<JToken> SendAsync(string chatId, string text)
		{
			return CallAsync(HttpMethod.Post, "/api/v1/message/", new { ChatId = chatId, Text = text });
		}
	}

	public static class Pictures
	{
		/// <summary>
		/// A JPEG of the given size, as the device's camera would store it.
		/// </summary>
		public static byte[] Jpeg(int width, int height)
		{
			using (var bitmap = new SkiaSharp.SKBitmap(width, height))
			{
				bitmap.Erase(SkiaSharp.SKColors.Coral);
				using (var data = bitmap.Encode(SkiaSharp.SKEncodedImageFormat.Jpeg, 80))
					return data.ToArray();
			}
		}

		public static string JpegBase64(int width, int height)
		{
			return Convert.ToBase64String(Jpeg(width, height));
		}
	}
}
