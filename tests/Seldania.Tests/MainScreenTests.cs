/*
 * These tests drive ChatPage through the real welcome and login pages and check which panel it
 * shows for the user's state. The server's store is read directly to check queue and chat status.
 * It is changed under its Lock to simulate decisions made on the server, which the app then picks
 * up through its syncs. LogIn is also used by tests in other classes.
 */
extern alias server;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ServerStatus = server::Seldania.UserStatus;

namespace Seldania.Tests
{
	/// <summary>
	/// The main screen: which panel ChatPage shows for the user's state, the timer's sync and the
	/// automatic chat request.
	/// </summary>
	public class MainScreenTests
	{
		/// <summary>
		/// Visibility is read on the main thread; the panel is looked up by name each time.
		/// </summary>
		static bool Shows(TestApp test, Page page, string panel)
		{
			return test.OnMain(() => test.Named<View>(page, panel).IsVisible);
		}

		/// <summary>
		/// The status comes straight from the server's store; Single throws if the peer is not
		/// registered there.
		/// </summary>
		static ServerStatus StatusOf(TestApp test, Peer peer)
		{
			return test.Server.Store.Users.Single(u => u.Id == peer.Id).Status;
		}

		/// <summary>
		/// Logs the peer in through the welcome and login pages, as the user does on a new install.
		/// </summary>
		internal static ChatPage LogIn(TestApp test, Peer peer)
		{
			test.Tap(test.WaitForPage<WelcomePage>(), "Already have an account? Log in");
			var login = test.WaitForPage<LoginPage>();
			test.Type(test.Named<Entry>(login, "txtEmail"), peer.Email);
			var password = test.Named<Entry>(login, "txtPassword");
			test.Type(password, peer.Password);
			// Completing the password field submits the login form, with no separate button tap.
			test.Complete(password);
			return test.WaitForPage<ChatPage>();
		}

		[Fact]
		public async Task AUserWithAPhotoWaitsInTheQueueUntilASecondUserOpensTheChat()
		{
			await using var test = await TestApp.StartAsync();
			var marco = await test.NewPeer("Marco", Gender.Male).RegisterAsync();
			var page = LogIn(test, marco);
			test.WaitFor(() => Shows(test, page, "panelWait"), "the Wait panel");
			test.WithText(page, "Looking for your first chat partner...");
			// A user with a photo is queued on the server automatically, with no action from the
			// user.
			test.WaitFor(() => StatusOf(test, marco) == ServerStatus.MatchRequested, "Marco in the queue");

			// The panel sums up the search filters once the profile is known (Settings loads it).
			test.Tap(page, "\uF0C9");
			test.Tap(test.OnMain(() => RootPage.Current.Master), "Settings");
			test.WaitForPage<Settings>();
			// Back, once Settings has loaded (it keeps the user while busy).
			test.WaitFor(() => Screen.Pages.Last() is Settings ? Application.Current.MainPage.SendBackButtonPressed() && false : Screen.Pages.Last() is ChatPage, "the way back");
			// The summary reflects the registration filters: both genders, ages 18 to 60, and no
			// distance limit.
			test.WaitFor(() => test.Named<Label>(page, "lblSettings").FormattedText?.ToString().Contains("Men and women, 18-60, Any country"), "the filter summary");

			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			// The second user's request is matched with the user already waiting, which opens the
			// chat for both.
			await anna.RequestChatAsync();
			test.WaitFor(() => Shows(test, page, "panelChat") && !Shows(test, page, "panelWait"), "the Chat panel");
			var chat = test.Server.Store.Chats.Single();
			Assert.True(chat.IsOpen && chat.Has(test.Server.Store.Users.Single(u => u.Id == marco.Id)));
			Assert.Equal(ServerStatus.Matching, StatusOf(test, anna));
			// The page's view model must be bound to the same chat that the server opened.
			Assert.Equal(chat.Id, test.OnMain(() => ((ChatViewModel)page.BindingContext).Chat.Id));
		}

		[Fact]
		public async Task AUserWithoutAPhotoSeesTheMissingPhotoPanelUntilThePhotoIsUploaded()
		{
			await using var test = await TestApp.StartAsync();
			var marco = await test.NewPeer("Marco", Gender.Male).RegisterAsync(withPhoto: false);
			var page = LogIn(test, marco);
			test.WaitFor(() => Shows(test, page, "panelMissingPhoto"), "the MissingPhoto panel");
			Assert.False(Shows(test, page, "panelWait"));
			// Without a photo, the user is not queued and stays Idle.
			Assert.Equal(ServerStatus.Idle, StatusOf(test, marco));

			await marco.CallAsync("POST", "/api/v1/user/myphoto/", Pictures.JpegBase64(40, 30));
			test.WaitFor(() => Shows(test, page, "panelWait") && !Shows(test, page, "panelMissingPhoto"), "the Wait panel");
			test.WaitFor(() => StatusOf(test, marco) == ServerStatus.MatchRequested, "Marco in the queue");
		}

		[Fact]
		public async Task AnExpiredAppShowsTheUpgradeLinkAndRequestsNoChat()
		{
			// MinVersion 2 is above the version 1 the app reports, so the app counts as expired.
			await using var test = await TestApp.StartAsync(o => o.MinVersion = 2);
			var marco = await test.NewPeer("Marco", Gender.Male).RegisterAsync();
			var page = LogIn(test, marco);
			test.WaitFor(() => Shows(test, page, "panelExpired"), "the Expired panel");
			test.Tap(page, "Update the app");
			test.WaitFor(() => Screen.OpenedUris.Any(u => u.ToString() == test.Server.BaseUrl + "/upgrade/android/YOUR_ANDROID_PACKAGE_NAME"), "the upgrade link");
			// An expired app must not queue the user.
			Assert.Equal(ServerStatus.Idle, StatusOf(test, marco));
		}

		[Fact]
		public async Task ADisabledAccountGetsTheBlockedAlert()
		{
			await using var test = await TestApp.StartAsync();
			var marco = await test.NewPeer("Marco", Gender.Male).RegisterAsync();
			var page = LogIn(test, marco);
			test.WaitFor(() => Shows(test, page, "panelWait"), "the Wait panel");
			// The status is changed under the store's lock, as the server does; the app notices it
			// on its next sync.
			lock (test.Server.Store.Lock)
				test.Server.Store.Users.Single(u => u.Id == marco.Id).Status = ServerStatus.Disabled;
			var alert = test.WaitForDialog("Account blocked");
			Assert.Contains(test.Server.BaseUrl + "/support", alert.Message);
			Assert.False(Shows(test, page, "panelWait"));
		}

		[Fact]
		public async Task ASyncAnsweredUnauthorizedLogsOutToTheWelcomePage()
		{
			await using var test = await TestApp.StartAsync();
			var marco = await test.NewPeer("Marco", Gender.Male).RegisterAsync();
			LogIn(test, marco);
			var push = (Com.OneSignal.OneSignalImplementation)Com.OneSignal.OneSignal.Current;
			// After login, the push service is tagged with the user's id; logging out must remove
			// that tag.
			Assert.Equal(marco.Id, push.Tags[Globals.OneSignalTagKeyUserId]);
			// The server ends the app's session.
			var settings = Plugin.Settings.CrossSettings.Current;
			lock (test.Server.Store.Lock)
				test.Server.Store.Logout(settings.GetValueOrDefault("SecureStore.Token", (string)null));
			test.WaitForPage<WelcomePage>();
			test.WaitFor(() => !push.Tags.ContainsKey(Globals.OneSignalTagKeyUserId), "the push tag to go");
			Assert.Null(settings.GetValueOrDefault("SecureStore.Token", (string)null));
		}
	}
}
