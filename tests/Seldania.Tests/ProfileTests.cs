/*
 * UI tests of the app user's own profile and password change. Each test opens My Profile from the
 * side menu and waits until the name field holds the registered name. It edits fields, then leaves
 * through the back glyph. Leaving is what saves, so the server's store is polled afterwards.
 * Password tests also check the stored token through the settings plugin.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Seldania.Tests
{
	public class ProfileTests
	{
		/// <summary>
		/// Icon-font glyph of the back button; tapping it leaves a page, and leaving the profile
		/// triggers the save.
		/// </summary>
		const string Back = "\uE5C4";

		[Fact]
		public async Task EditedNameAndDescriptionAreSavedOnLeavingThePage()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			// A valid email is set through the API first, so the page must not show the
			// invalid-email error for it.
			await me.CallAsync("PUT", "/api/v1/user/me/", new { Email = "marco@mail.com" });
			var page = OpenMyProfile(test);
			test.WithText(page, AppResources.Man);
			Assert.DoesNotContain(AppResources.ErrorEmailNotValid, test.OnMain(() => TestApp.Descendants(page).OfType<Label>().Select(l => l.Text).ToList()));
			test.Type(test.Named<Entry>(page, "txtName"), "Marco Polo");
			// The editor's text is set directly on the main thread instead of being typed.
			test.OnMain(() => test.Named<Editor>(page, "txtDescription").Text = "Travelling");
			test.Tap(page, Back);

			var user = test.Server.Store.Users.Single();
			test.WaitFor(() => user.Name == "Marco Polo", "the saved name");
			Assert.Equal("Travelling", user.Description);
			// Saving also leaves the profile page, so it is no longer active.
			Assert.False(test.OnMain(() => MyProfile.IsActive));
		}

		[Fact]
		public async Task AnInvalidNameIsKeptBackAndATakenEmailShowsTheSaveError()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna").RegisterAsync();
			await anna.CallAsync("PUT", "/api/v1/user/me/", new { Email = "anna@mail.com" });
			var marco = test.Server.Store.Users.Single(u => u.Name == "Marco");
			var page = OpenMyProfile(test);
			var name = test.Named<Entry>(page, "txtName");
			test.Type(name, "Marco 2");
			// Completing the entry runs the name check that shows the error.
			test.Complete(name);
			test.WithText(page, AppResources.ErrorNameNotValid);
			test.OnMain(() => test.Named<Editor>(page, "txtDescription").Text = "Travelling");
			test.Tap(page, Back);
			test.WaitFor(() => marco.Description == "Travelling", "the saved description");
			// The invalid name is kept back while the valid description in the same save still
			// reaches the server.
			Assert.Equal("Marco", marco.Name);

			page = OpenMyProfile(test);
			// This email is already held by the other peer, so saving fails and the user's email
			// stays unchanged.
			test.Type(test.Named<Entry>(page, "txtEmail"), "anna@mail.com");
			test.Tap(page, Back);
			test.Answer(AppResources.ErrorSaveMyProfile, AppResources.Ok);
			Assert.NotEqual("anna@mail.com", marco.Email);
		}

		[Fact]
		public async Task TappingTheLocationNamesThePlaceAndSavesThePosition()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			// The app's place lookup reads this variable, and the saved position is checked below.
			Environment.SetEnvironmentVariable("SELDANIA_PLACE", "Milano");
			var page = OpenMyProfile(test);

			test.Tap(page, AppResources.YourLocation);
			test.WithText(page, "Milano");
			test.Tap(page, Back);

			var user = test.Server.Store.Users.Single();
			test.WaitFor(() => user.PositionName == "Milano", "the saved place");
			Assert.Equal((45.46, 9.19), (user.PositionLatitude.Value, user.PositionLongitude.Value));
		}

		[Fact]
		public async Task ChangingThePasswordKeepsTheNewToken()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var oldToken = Token();
			var page = OpenChangePassword(test);

			// The first value is the registration password, which the last test also confirms is
			// stored.
			FillPasswords(test, page, "password1", "newsecret1", "newsecret1");
			test.TapButton(page, AppResources.ChangePassword);

			test.WaitForPage<MyProfile>();
			var user = test.Server.Store.Users.Single();
			Assert.Equal("newsecret1", user.Password);
			Assert.NotEqual(oldToken, Token());
			// The new token still authenticates the same user, and the app remains logged in.
			Assert.Same(user, test.Server.Store.Authenticate(Token()));
			Assert.True(test.OnMain(() => App.ServiceLocator.Api.IsLogged));
		}

		[Fact]
		public async Task AWrongOldPasswordOrAMismatchedConfirmationChangesNothing()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var page = OpenChangePassword(test);

			FillPasswords(test, page, "password1", "newsecret1", "newsecret2");
			test.TapButton(page, AppResources.ChangePassword);
			// A mismatched confirmation shows both a dialog and an inline error, and nothing is
			// sent.
			test.Answer(AppResources.ErrorPasswordNotMatching, AppResources.Ok);
			test.WithText(page, AppResources.ErrorPasswordNotMatching);

			FillPasswords(test, page, "wrong-password", "newsecret1", "newsecret1");
			test.TapButton(page, AppResources.ChangePassword);
			test.Answer(AppResources.ErrorChangePasswordMessage, AppResources.Ok);

			Assert.Equal("password1", test.Server.Store.Users.Single().Password);
			// After both failures the change-password page is still the top page.
			Assert.IsType<ChangePasswordPage>(test.OnMain(() => Screen.Pages.Last()));
		}

		static string Token()
		{
			// Reads the stored login token directly from the settings plugin.
			return Plugin.Settings.CrossSettings.Current.GetValueOrDefault<string>("SecureStore.Token", null);
		}

		static MyProfile OpenMyProfile(TestApp test)
		{
			test.WaitForPage<ChatPage>();
			// Opens the side menu by setting IsPresented instead of tapping the menu glyph.
			test.OnMain(() => RootPage.Current.IsPresented = true);
			test.Tap(test.OnMain(() => RootPage.Current.Master), AppResources.MyProfile);
			var page = test.WaitForPage<MyProfile>();
			// The page counts as loaded only once the name field holds "Marco", so every test here
			// must log in under that name.
			test.WaitFor(() => test.Named<Entry>(page, "txtName").Text == "Marco", "the loaded profile");
			return page;
		}

		static ChangePasswordPage OpenChangePassword(TestApp test)
		{
			var profile = OpenMyProfile(test);
			test.TapButton(profile, AppResources.ChangePassword);
			return test.WaitForPage<ChangePasswordPage>();
		}

		static void FillPasswords(TestApp test, Page page, params string[] passwords)
		{
			// Entries are taken in tree order and filled by index, so the values go in as old, new
			// and confirmation.
			var entries = test.OnMain(() => TestApp.Descendants(page).OfType<Entry>().ToArray());
			for (int i = 0; i < passwords.Length; i++)
				test.Type(entries[i], passwords[i]);
		}

	}
}
