/*
 * These tests open the side menu and Settings from ChatPage's wait state and check what the app
 * sends to the server when Settings is left. They also check which links are shared or opened, and
 * how logout and account deletion end the session. The server's store is read to confirm saved
 * filters, missing users and refused tokens. The position and denied permissions come from
 * environment variables that each test sets before the step that reads them.
 */
extern alias server;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Share;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ServerFilterGender = server::Seldania.FilterGender;

namespace Seldania.Tests
{
	public class MenuSettingsTests
	{
		/// <summary>
		/// Gender, minimum age and distance are changed, and the location is refreshed. Leaving
		/// Settings must save all of them and update the wait panel's summary.
		/// </summary>
		[Fact]
		public async Task ChangedFiltersAreSavedOnLeavingSettingsAndSummedUpOnTheWaitPanel()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var settings = OpenSettings(test);
			test.Tap(settings, AppResources.InterestedIn);
			test.Answer(AppResources.InterestedIn, AppResources.Women);
			test.Tap(settings, AppResources.From);
			// The picker's wheel: the user picks the eighth age.
			test.OnMain(() => TestApp.Descendants(settings).OfType<Picker>().First().SelectedIndex = 7);
			test.Tap(settings, AppResources.Distance);
			test.Answer(AppResources.Distance, "50 km");
			// The first position read is the one StartAsync set, with latitude 45.46.
			test.WaitFor(() => settings.BindingContext is SettingsViewModel vm && vm.PositionLatitude == 45.46 && !vm.IsBusy, "the position");
			// The user has moved and refreshes the location.
			Environment.SetEnvironmentVariable("SELDANIA_POSITION", "45.07,7.69");
			test.Tap(settings, "\uf021");
			test.WaitFor(() => settings.BindingContext is SettingsViewModel vm && vm.PositionLatitude == 45.07 && !vm.IsBusy, "the new position");
			// Going back is what triggers the save, so the server is polled afterwards.
			test.Tap(settings, "\uE5C4");

			var user = test.WaitFor(() => test.Server.Store.Users.SingleOrDefault(u => u.FilterAgeMin == 25), "the filters on the server");
			// The maximum age keeps its registered value of 60, while the other fields take the
			// new values.
			Assert.Equal((ServerFilterGender.Female, 60, 50.0, 45.07, 7.69), (user.FilterGender, user.FilterAgeMax.Value, user.FilterDistanceKm.Value, user.PositionLatitude.Value, user.PositionLongitude.Value));
			var wait = test.Named<ChatStateWait>(test.WaitForPage<ChatPage>(), "panelWait");
			test.WaitFor(() => test.Named<Label>(wait, "lblSettings").FormattedText?.ToString().Contains(AppResources.Women + ", 25-60, 50 km"), "the filter summary");
		}

		[Fact]
		public async Task DistanceWithoutLocationPermissionFallsBackToAnywhere()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var settings = OpenSettings(test);
			// Location is denied only after Settings has loaded, so the distance pick is the first
			// step to need it.
			Environment.SetEnvironmentVariable("SELDANIA_DENIED_PERMISSIONS", "Location");
			test.Tap(settings, AppResources.Distance);
			test.Answer(AppResources.Distance, "50 km");
			test.Answer(AppResources.ErrorLocationTitle, AppResources.Ok);
			// After the error is dismissed, the distance goes back to DISTANCE_NULL, which is
			// shown as Anywhere.
			test.WaitFor(() => ((SettingsViewModel)settings.BindingContext).FilterDistanceKm == FilterDistanceConverter.DISTANCE_NULL, "the distance to reset");
			test.WithText(settings, AppResources.Anywhere);
		}

		[Fact]
		public async Task MenuAndSettingsLinksShareAndOpenTheirAddresses()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: async t =>
			{
				var peer = await t.NewPeer("Marco", Gender.Male).RegisterAsync();
				// As the app registers a user without a position: no distance limit.
				lock (t.Server.Store.Lock)
					t.Server.Store.Users.Single().FilterDistanceKm = FilterDistanceConverter.DISTANCE_NULL;
				return peer;
			});
			// The addresses come with the configuration, which the app fetches shortly after start.
			test.WaitFor(() => App.ServiceLocator.Configuration.ShareUrl.StartsWith(test.Server.BaseUrl), "the configuration");
			var menu = OpenMenu(test);
			Assert.Equal("v. 1", test.OnMain(() => menu.FindByName<Label>("lblVersion").Text));
			// Shared is a common list, so it is emptied under its lock before the taps.
			lock (CrossShare.Shared)
				CrossShare.Shared.Clear();
			test.Tap(menu, AppResources.InviteFriend);
			test.Tap(menu, AppResources.HelpSupport);
			// Only the invite produces a share; help and support opens an address instead, as the
			// later check shows.
			var shared = test.WaitFor(() => { lock (CrossShare.Shared) return CrossShare.Shared.LastOrDefault(); }, "a share");
			Assert.Equal((AppResources.ShareTitle, AppResources.ShareText, test.Server.BaseUrl + "/share"), (shared.Title, shared.Text, shared.Url));

			var settings = OpenSettings(test);
			test.Tap(settings, AppResources.Terms);
			test.Tap(settings, AppResources.PrivacyPolicy);
			var opened = test.OnMain(() => Screen.OpenedUris.Select(u => u.ToString()).ToList());
			// The last three opened addresses must follow the tap order: support, terms, privacy.
			Assert.Equal(new[] { "/support", "/terms", "/privacy" }.Select(p => test.Server.BaseUrl + p), opened.TakeLast(3));

			// Leaving Settings unchanged saves nothing (a save would send the time zone).
			test.Tap(settings, "\uE5C4");
			test.WaitForPage<ChatPage>();
			// A wait cannot prove that nothing happened, so a fixed pause gives any save time to
			// arrive before the check.
			System.Threading.Thread.Sleep(500);
			Assert.Null(test.Server.Store.Users.Single().Timezone);
		}

		[Fact]
		public async Task PickedItemReplacesThePageAboveTheChat()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			OpenSettings(test);
			// A swipe from the edge opens the menu over Settings.
			test.OnMain(() => RootPage.Current.IsPresented = true);
			test.Tap(test.OnMain(() => RootPage.Current.Master), AppResources.MyProfile);
			test.WaitForPage<MyProfile>();
			var stack = test.OnMain(() => RootPage.Current.MasterNavigation.NavigationStack.Select(p => p.GetType()).ToList());
			// Picking from the menu replaces Settings, so MyProfile sits directly above ChatPage.
			Assert.Equal(new[] { typeof(ContentPage), typeof(ChatPage), typeof(MyProfile) }, stack);
			Assert.False(test.OnMain(() => RootPage.Current.IsPresented));
		}

		[Fact]
		public async Task LogoutLandsOnWelcomeAndRetiresTheToken()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var settings = OpenSettings(test);
			test.Tap(settings, AppResources.Logout);
			test.Answer(AppResources.MessageLogout, AppResources.Yes);
			test.WaitForPage<WelcomePage>();
			// After logout, the old token is refused with 401.
			var refused = await Assert.ThrowsAsync<HttpRequestException>(() => me.SyncAsync());
			Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
			// The user still exists on the server after logout.
			Assert.Single(test.Server.Store.Users);
		}

		[Fact]
		public async Task DeleteAccountForgetsTheUser()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var settings = OpenSettings(test);
			test.Tap(settings, AppResources.DeleteAccount);
			test.Answer(AppResources.QuestionDeleteAccountTitle, AppResources.Yes);
			test.WaitForPage<WelcomePage>();
			Assert.Empty(test.Server.Store.Users);
			// After deletion, logging in with the old credentials is refused with 401.
			var refused = await Assert.ThrowsAsync<HttpRequestException>(() => me.CallAsync(HttpMethod.Post, "/api/v1/login/", new { me.Email, me.Password }));
			Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
		}

		/// <summary>
		/// Requires the wait panel to be visible before the menu glyph is tapped, and returns the
		/// opened master page as a SideMenu.
		/// </summary>
		static SideMenu OpenMenu(TestApp test)
		{
			var chat = test.WaitForPage<ChatPage>();
			test.WaitFor(() => test.Named<ChatStateWait>(chat, "panelWait").IsVisible, "the wait panel");
			test.Tap(chat, "\uF0C9");
			test.WaitFor(() => RootPage.Current.IsPresented, "the menu to open");
			return test.OnMain(() => (SideMenu)RootPage.Current.Master);
		}

		static Settings OpenSettings(TestApp test)
		{
			test.Tap(OpenMenu(test), AppResources.Settings);
			var settings = test.WaitForPage<Settings>();
			// Settings loads the profile while busy, so callers get the page only after loading
			// ends.
			test.WaitFor(() => !((SettingsViewModel)settings.BindingContext).IsBusy, "the settings to load");
			return settings;
		}
	}
}
