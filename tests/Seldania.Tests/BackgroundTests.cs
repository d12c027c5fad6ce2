/*
 * Tests of the app's background work while a logged-in user is on the chat screen: server polling
 * with its offline and server-down notices, push notifications, limits from the server
 * configuration, the rating prompt and ads. Each test starts a TestApp, logs a registered peer in
 * and usually opens a chat that another peer requests. Many tests change the app's behaviour while
 * it runs, through environment variables it reads on each call, settings written to CrossSettings
 * or notifications handed to the push implementation, and then wait for the effect on screen or in
 * the printed log. The static helpers read the chat page's view model and message list from the
 * main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Com.OneSignal;
using Xamarin.Forms;
using Xunit;

namespace Seldania.Tests
{
	/// <summary>
	/// The work behind the screens: configuration, offline and server down, push notifications,
	/// the rating prompt, ads, logging.
	/// </summary>
	public class BackgroundTests
	{
		/// <summary>
		/// The chat page's binding context is its ChatViewModel; the cast throws if another context
		/// is bound.
		/// </summary>
		static ChatViewModel ViewModel(ChatPage page)
		{
			return (ChatViewModel)page.BindingContext;
		}

		/// <summary>
		/// Anna asks for a chat, which the app's user, waiting, gets; returns its id.
		/// </summary>
		static async Task<string> ChatWith(TestApp test, ChatPage page, Peer anna)
		{
			await anna.RequestChatAsync();
			// WaitFor keeps polling while the chat id is still null, which lasts until the chat
			// reaches the app.
			return test.WaitFor(() => ViewModel(page).Chat?.Id, "the chat with " + anna.Name);
		}

		/// <summary>
		/// A first chat with Anna, which she ends and asks for again: the user's second match.
		/// </summary>
		static async Task<string> SecondChatWith(TestApp test, ChatPage page, Peer anna)
		{
			var first = await ChatWith(test, page, anna);
			await anna.CallAsync("GET", "/api/v1/chat/" + first + "/next/");
			await anna.RequestChatAsync();
			// The predicate gives null while the first chat's id is still shown, so the wait ends
			// only when a chat with a different id arrives.
			return test.WaitFor(() => ViewModel(page).Chat?.Id is string id && id != first ? id : null, "the second chat");
		}

		static List<ChatMessage> Shown(TestApp test, ChatPage page)
		{
			// Copies the message list's items into a new list on the main thread, so callers can
			// check them while the list changes.
			return test.OnMain(() => ((IEnumerable)test.Named<ListView>(page, "lstMessages").ItemsSource).Cast<ChatMessage>().ToList());
		}

		/// <summary>
		/// Whether the label with the text shows (to be called on the main thread).
		/// </summary>
		static bool Shows(Page page, string text)
		{
			// Single throws unless exactly one label has the text, so a missing or repeated notice
			// fails the test instead of reading as hidden.
			return TestApp.Descendants(page).OfType<Label>().Single(l => l.Text == text).IsVisible;
		}

		static OneSignalImplementation Push
		{
			// The cast exposes the members the tests need beyond the OneSignal interface: Tags,
			// PlayerId and Deliver.
			get { return (OneSignalImplementation)OneSignal.Current; }
		}

		[Fact]
		public async Task AnUnreachableServerShowsOfflineAndAnErringOneServerDownUntilItAnswersAgain()
		{
			await using var test = await TestApp.StartAsync();
			var marco = await test.NewPeer("Marco", Gender.Male).RegisterAsync();
			var page = MainScreenTests.LogIn(test, marco);
			// The app reads the server's address on each call: a closed port stands for a server
			// that cannot be reached, a path it does not know for one that answers errors.
			var url = test.Server.BaseUrl;
			// Port 0 lets the system pick a free port; stopping the listener straight away leaves
			// a port where connections are refused.
			var closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			var deadUrl = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();

			Environment.SetEnvironmentVariable("SELDANIA_BASE_URL", deadUrl);
			test.WithText(page, "No internet connection");
			// The sync failure must also be logged under App.Sync, not only shown as the notice.
			test.WaitFor(() => test.Printed(100).Contains("App.Sync"), "the logged sync failure");
			Environment.SetEnvironmentVariable("SELDANIA_BASE_URL", url);
			test.WaitFor(() => !Shows(page, "No internet connection"), "the offline notice to go");

			// The same server with a path it does not serve answers with errors, which the app
			// shows as server down rather than offline.
			Environment.SetEnvironmentVariable("SELDANIA_BASE_URL", url + "/api/v0");
			test.WithText(page, "The server cannot be reached. Trying again...");
			Environment.SetEnvironmentVariable("SELDANIA_BASE_URL", url);
			test.WaitFor(() => !Shows(page, "The server cannot be reached. Trying again..."), "the server-down notice to go");
			// The crash reporter's listener must carry the logged-in user's id.
			Assert.Equal(marco.Id, HockeyApp.Android.CrashManager.Listener.UserID);
		}

		[Fact]
		public async Task AReceivedNotificationSyncsAtOnceAndShowsTheNewMessage()
		{
			await using var test = await TestApp.StartAsync();
			var marco = await test.NewPeer("Marco", Gender.Male).RegisterAsync();
			var page = MainScreenTests.LogIn(test, marco);
			var anna = await test.NewPeer().RegisterAsync();
			var chatId = await ChatWith(test, page, anna);
			// Logging in tags the push registration with the user's id and sends the device's
			// player id to the server, which is how the server reaches this device.
			Assert.Equal(marco.Id, Push.Tags[Globals.OneSignalTagKeyUserId]);
			test.WaitFor(() => test.Server.Store.Users.Single(u => u.Id == marco.Id).PlayerId == Push.PlayerId, "the player id on the server");

			// From now on the timer syncs every ten minutes, so only the notification brings the
			// message soon.
			var settings = Plugin.Settings.CrossSettings.Current;
			settings.AddOrUpdateValue("RandomMinWaitLong", 600);
			settings.AddOrUpdateValue("RandomMaxWaitLong", 601);
			await Task.Delay(3500);
			await anna.SendAsync(chatId, "Ciao!");
			// The "c" entry carries the chat id; opened: false delivers the notification as
			// received in the background, not tapped.
			Assert.True(Push.Deliver(new Dictionary<string, object> { { "c", chatId } }, opened: false));
			// The last argument gives a short limit, so the message has to arrive through the
			// notification's sync and not the slow timer.
			test.WaitFor(() => Shown(test, page).Any(m => m.Text == "Ciao!"), "Anna's message", 5);
		}

		[Fact]
		public async Task OpeningAChatNotificationBringsTheChatPageForward()
		{
			await using var test = await TestApp.StartAsync();
			var page = MainScreenTests.LogIn(test, await test.NewPeer("Marco", Gender.Male).RegisterAsync());
			var chatId = await ChatWith(test, page, await test.NewPeer().RegisterAsync());
			test.Tap(page, "\uF0C9");
			// The tap on the icon label must open the side menu before Settings can be chosen from
			// it.
			test.WaitFor(() => RootPage.Current.IsPresented, "the menu");
			test.Tap(test.OnMain(() => RootPage.Current.Master), "Settings");
			test.WaitForPage<Settings>();
			// Choosing a page from the menu closes the menu again.
			Assert.False(test.OnMain(() => RootPage.Current.IsPresented));

			// One without a chat leaves the page as it is.
			Assert.True(Push.Deliver(new Dictionary<string, object>(), opened: true));
			await Task.Delay(1000);
			// The zero limit checks the current page at once; after the pause, Settings must still
			// be on top.
			test.WaitForPage<Settings>(0);
			Assert.True(Push.Deliver(new Dictionary<string, object> { { "c", chatId } }, opened: true));
			// The chat page brought forward is the same instance as before and shows the chat
			// named in the notification.
			Assert.Same(page, test.WaitForPage<ChatPage>());
			Assert.Equal(chatId, test.OnMain(() => ViewModel(page).Chat.Id));
		}

		[Fact]
		public async Task TheConfiguredMessageCapWarnsBeforeTheLastMessage()
		{
			// The server configuration allows 12 messages in a row.
			await using var test = await TestApp.StartAsync(o => o.MaxConsecutiveMessages = 12);
			var marco = await test.NewPeer("Marco", Gender.Male).RegisterAsync();
			var page = MainScreenTests.LogIn(test, marco);
			var chatId = await ChatWith(test, page, await test.NewPeer().RegisterAsync());
			// Eleven messages sent from the user's own account make the next message typed in the
			// app the twelfth, the last one allowed, so the warning comes before it goes out.
			for (int i = 0; i < 11; i++)
				await marco.SendAsync(chatId, "Ciao " + i);
			test.WaitFor(() => Shown(test, page).Count(m => m.Text != null && m.Text.StartsWith("Ciao ")) == 11, "the eleven messages");
			var entry = test.Named<Entry>(page, "txtEntryAndroid");
			test.Type(entry, "Ci sei?");
			// Completing the entry sends it, as the keyboard's send key would.
			test.Complete(entry);
			Assert.StartsWith("You can send 12 messages in a row", test.WaitForDialog("Too many messages").Message);
		}

		[Fact]
		public async Task TheTimersConfigurationRefreshExpiresAnOldApp()
		{
			// Started with a token alone, the app has no configuration until the timer fetches it.
			await using var test = await TestApp.StartAsync(o => o.MinVersion = 2, t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var page = test.WaitForPage<ChatPage>();
			test.WaitFor(() => test.Named<View>(page, "panelExpired").IsVisible, "the Expired panel");
		}

		[Fact]
		public async Task AUserWhoEnjoyedAChatIsAskedToRateTheAppWhenWaitingAgain()
		{
			await using var test = await TestApp.StartAsync();
			var page = MainScreenTests.LogIn(test, await test.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer().RegisterAsync();
			var chatId = await ChatWith(test, page, anna);
			// Eight messages from the peer make the chat count as enjoyed in this test.
			for (int i = 0; i < 8; i++)
				await anna.SendAsync(chatId, "Messaggio " + i);
			test.WaitFor(() => Shown(test, page).Count(m => m.Text != null && m.Text.StartsWith("Messaggio ")) == 8, "Anna's messages");
			// When the peer ends the chat the user is waiting again, which is when the two prompts
			// come.
			await anna.CallAsync("GET", "/api/v1/chat/" + chatId + "/next/");
			test.Answer("Are you enjoying the app?", "Yes!");
			test.Answer("Would you like to rate the app?", "OK, sure");
			// Agreeing to rate opens the rating address on the test server for the Android
			// package.
			test.WaitFor(() => Xamarin.Forms.Platform.Android.Screen.OpenedUris.Any(u => u.ToString() == test.Server.BaseUrl + "/rate/android/YOUR_ANDROID_PACKAGE_NAME"), "the rating link");
		}

		[Fact]
		public async Task WithAdsOnTheSecondChatShowsTheConfiguredBannerThenAnInterstitial()
		{
			await using var test = await TestApp.StartAsync(o => o.EnableAds = true);
			var page = MainScreenTests.LogIn(test, await test.NewPeer("Marco", Gender.Male).RegisterAsync());
			// Ads wait for the user's second chat, so a first chat alone would place no banner.
			await SecondChatWith(test, page, await test.NewPeer().RegisterAsync());
			var ad = test.WaitFor(() => test.Named<ContentView>(page, "adContainer").Content as Ad, "the banner");
			// The banner's native control must use the banner unit id from the configuration.
			Assert.Equal("admob-banner-android", test.OnMain(() => ((AdmobAdRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(ad)).Control.AdUnitId));

			// The interstitial loads when ads are first on and shows with the next banner.
			test.Restart();
			test.WaitForPage<ChatPage>();
			test.WaitFor(() => test.Printed(100).Contains("ad: interstitial admob-interstitial-android"), "the interstitial");
		}

		[Fact]
		public async Task WithAdsOffNoBannerIsPlaced()
		{
			await using var test = await TestApp.StartAsync();
			var page = MainScreenTests.LogIn(test, await test.NewPeer("Marco", Gender.Male).RegisterAsync());
			await SecondChatWith(test, page, await test.NewPeer().RegisterAsync());
			// Waiting for the Chat panel makes sure the second chat is showing before the empty
			// container is checked.
			test.WaitFor(() => test.Named<View>(page, "panelChat").IsVisible, "the Chat panel");
			Assert.Null(test.OnMain(() => test.Named<ContentView>(page, "adContainer").Content));
		}
	}
}
