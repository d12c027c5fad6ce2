/*
 * End-to-end tests of registration, login and password reset, each run against a freshly started
 * TestApp that is driven through its welcome, register and login pages as a user would drive them.
 * Taps, typing and dialog answers go through TestApp, and control values are set inside OnMain so
 * they change on the main thread. Each test then checks both sides: the page left on screen, the
 * users held in the test server's store, and the token saved in settings under SecureStore.Token.
 * Some tests change environment variables after start to deny a permission or to send the app's
 * calls to an address where nothing answers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Seldania.Tests
{
	public class AccountTests
	{
		[Fact]
		public async Task RegisteringFromTheWelcomePageEndsOnTheMainScreen()
		{
			// The await using disposes the running app when the test ends, whether it passes or
			// fails.
			await using var test = await TestApp.StartAsync();
			var welcome = test.WaitForPage<WelcomePage>();
			test.Tap(welcome, AppResources.Register);
			var page = test.WaitForPage<RegisterPage>();
			// The only label with FormattedText on the register page is the one carrying the
			// terms; Single throws if a second one is added, so the test fails loudly rather than
			// tapping the wrong label.
			test.Tap(test.OnMain(() => TestApp.Descendants(page).OfType<Label>().Single(l => l.FormattedText != null)));
			test.WaitFor(() => Screen.OpenedUris.Contains(new Uri("https://www.seldania.example/terms")), "the terms");

			// Each choice field opens a dialog titled with the field's own text, and Answer picks
			// the option in that dialog; WithText then checks that the chosen option is shown on
			// the page.
			test.Tap(page, AppResources.Iam);
			test.Answer(AppResources.Iam, AppResources.Woman);
			test.WithText(page, AppResources.Woman);
			test.Tap(page, AppResources.InterestedIn);
			test.Answer(AppResources.InterestedIn, AppResources.MenAndWomen);
			test.OnMain(() => test.Named<DatePicker>(page, "date").Date = new DateTime(1990, 3, 4));
			// The asserts below expect index 7 to be stored as a minimum age of 25 and index 22 as
			// a maximum of 40, so each index maps to an age 18 higher.
			test.OnMain(() => test.Named<Picker>(page, "pickerAgeMin").SelectedIndex = 7);
			test.OnMain(() => test.Named<Picker>(page, "pickerAgeMax").SelectedIndex = 22);
			test.Tap(page, AppResources.Distance);
			test.Answer(AppResources.Distance, "100 km");
			// A top-level domain of four letters or more is a valid address.
			FillAccount(test, page, "giulia@studio.design", "secret123", "Giulia");
			// TapButton is used here because the page also shows a tap target with the Register
			// text that is not the submit button.
			test.TapButton(page, AppResources.Register);

			test.WaitForPage<ChatPage>();
			var user = test.Server.Store.Users.Single();
			// The enums are compared as ints: the Woman answer is expected as 1 and MenAndWomen as
			// 2.
			Assert.Equal(("giulia@studio.design", "Giulia", 1, 2), (user.Email, user.Name, (int)user.Gender, (int)user.FilterGender));
			Assert.Equal((new DateTime(1990, 3, 4), 25, 40, 100d), (user.BirthDate, user.FilterAgeMin.Value, user.FilterAgeMax.Value, user.FilterDistanceKm.Value));
			// These are the coordinates the test app is expected to report as the device position.
			Assert.Equal((45.46, 9.19), (user.PositionLatitude.Value, user.PositionLongitude.Value));
			Assert.NotNull(Plugin.Settings.CrossSettings.Current.GetValueOrDefault<string>("SecureStore.Token", null));
		}

		[Fact]
		public async Task AnInvalidFormShowsTheFirstErrorAndSendsNothing()
		{
			await using var test = await TestApp.StartAsync();
			test.Tap(test.WaitForPage<WelcomePage>(), AppResources.Register);
			var page = test.WaitForPage<RegisterPage>();
			test.OnMain(() => test.Named<DatePicker>(page, "date").Date = new DateTime(1990, 3, 4));

			// A name made only of a space counts as empty, so the first attempt fails on the name
			// even though email and password are valid.
			FillAccount(test, page, "giulia@mail.com", "secret123", " ");
			test.TapButton(page, AppResources.Register);
			test.Answer(AppResources.ErrorNameEmpty, AppResources.Ok);

			FillAccount(test, page, "giulia@mail.com", "short", "Giulia");
			test.TapButton(page, AppResources.Register);
			// The message is formatted with 8, the minimum length; "short" has five characters and
			// is refused, while "secret123" has nine.
			test.Answer(string.Format(AppResources.ErrorPasswordTooShort, 8), AppResources.Ok);
			test.WithText(page, string.Format(AppResources.ErrorPasswordTooShort, 8));

			// Neither failed attempt may reach the server, and the register page must still be the
			// top page.
			Assert.Empty(test.Server.Store.Users);
			Assert.IsType<RegisterPage>(test.OnMain(() => Screen.Pages.Last()));
		}

		[Fact]
		public async Task ATakenEmailShowsTheAlreadyRegisteredMessage()
		{
			await using var test = await TestApp.StartAsync();
			var anna = await test.NewPeer("Anna").RegisterAsync();
			// The peer's email is changed to a lowercase address, and the form then types it with
			// a capital A; the refusal shows that the server matches emails regardless of case,
			// and the message repeats the address as it was typed.
			await anna.CallAsync("PUT", "/api/v1/user/me/", new { Email = "anna@mail.com" });
			test.Tap(test.WaitForPage<WelcomePage>(), AppResources.Register);
			var page = test.WaitForPage<RegisterPage>();
			test.OnMain(() => test.Named<DatePicker>(page, "date").Date = new DateTime(1990, 3, 4));
			FillAccount(test, page, "Anna@mail.com", "secret123", "Giulia");
			test.TapButton(page, AppResources.Register);

			test.Answer(string.Format(AppResources.ErrorEmailAlreadyRegistered, "Anna@mail.com"), AppResources.Ok);
			// The only user is the peer registered above, so the new account was not created.
			Assert.Single(test.Server.Store.Users);
			Assert.IsType<RegisterPage>(test.OnMain(() => Screen.Pages.Last()));
		}

		[Fact]
		public async Task WithoutTheLocationPermissionTheFirstTapWarnsAndTheSecondRegistersWithoutADistance()
		{
			await using var test = await TestApp.StartAsync();
			// The variable is set after the app has started, so it is in place when the register
			// tap asks for location.
			Environment.SetEnvironmentVariable("SELDANIA_DENIED_PERMISSIONS", "Location");
			test.Tap(test.WaitForPage<WelcomePage>(), AppResources.Register);
			var page = test.WaitForPage<RegisterPage>();
			test.OnMain(() => test.Named<DatePicker>(page, "date").Date = new DateTime(1990, 3, 4));
			FillAccount(test, page, "giulia@mail.com", "secret123", "Giulia");

			test.TapButton(page, AppResources.Register);
			// The first tap only warns and sends nothing; a second tap goes ahead without a
			// position.
			test.Answer(AppResources.ErrorLocationTitle, AppResources.Ok);
			Assert.Empty(test.Server.Store.Users);
			test.TapButton(page, AppResources.Register);

			test.WaitForPage<ChatPage>();
			var user = test.Server.Store.Users.Single();
			// Without a position the latitude stays null and the distance filter holds
			// FilterDistanceConverter.DISTANCE_NULL.
			Assert.Equal((null, FilterDistanceConverter.DISTANCE_NULL), (user.PositionLatitude, user.FilterDistanceKm.Value));
		}

		[Fact]
		public async Task LoggingInWithTheRightPasswordOpensTheMainScreen()
		{
			await using var test = await TestApp.StartAsync();
			var anna = await test.NewPeer("Anna").RegisterAsync();
			var page = OpenLogin(test);

			test.Type(test.Named<Entry>(page, "txtEmail"), anna.Email);
			test.Type(test.Named<Entry>(page, "txtPassword"), anna.Password);
			test.TapButton(page, AppResources.Login);

			test.WaitForPage<ChatPage>();
			var token = Plugin.Settings.CrossSettings.Current.GetValueOrDefault<string>("SecureStore.Token", null);
			// The token saved after login must authenticate as the one registered user, which
			// proves it is a real token issued by the server.
			Assert.Same(test.Server.Store.Authenticate(token), test.Server.Store.Users.Single());
		}

		[Fact]
		public async Task AWrongPasswordIsRefusedAndAnyOtherFailureGetsTheGenericMessage()
		{
			await using var test = await TestApp.StartAsync();
			var anna = await test.NewPeer("Anna").RegisterAsync();
			var page = OpenLogin(test);

			test.Type(test.Named<Entry>(page, "txtEmail"), anna.Email);
			test.Type(test.Named<Entry>(page, "txtPassword"), "wrong-password");
			test.TapButton(page, AppResources.Login);
			test.Answer(AppResources.LoginErrorCredentials, AppResources.Ok);

			// A refused login saves no token and stays on the login page.
			Assert.Null(Plugin.Settings.CrossSettings.Current.GetValueOrDefault<string>("SecureStore.Token", null));
			Assert.IsType<LoginPage>(test.OnMain(() => Screen.Pages.Last()));

			// Nothing is expected to listen on port 1 of the loopback address, so the next login
			// fails to connect and gets the generic message instead of the credentials one.
			Environment.SetEnvironmentVariable("SELDANIA_BASE_URL", "http://127.0.0.1:1");
			test.Type(test.Named<Entry>(page, "txtPassword"), anna.Password);
			test.TapButton(page, AppResources.Login);
			test.Answer(AppResources.LoginErrorGeneric, AppResources.Ok);
			Assert.IsType<LoginPage>(test.OnMain(() => Screen.Pages.Last()));
		}

		[Fact]
		public async Task ForgotPasswordAsksForTheEmailThenSendsTheReset()
		{
			await using var test = await TestApp.StartAsync();
			var anna = await test.NewPeer("Anna").RegisterAsync();
			var page = OpenLogin(test);

			test.Tap(page, AppResources.ForgotPassword);
			// With the email field still empty, the link only asks for an email and sends no
			// reset.
			test.Answer(AppResources.ResetPasswordInstructions, AppResources.Ok);

			test.Type(test.Named<Entry>(page, "txtEmail"), anna.Email);
			test.Tap(page, AppResources.ForgotPassword);
			test.Answer(AppResources.ResetPasswordSuccessMessage, AppResources.Ok);
		}


		/// <summary>
		/// Leaves the welcome page through its login link and returns the login page once it is on
		/// screen.
		/// </summary>
		static LoginPage OpenLogin(TestApp test)
		{
			test.Tap(test.WaitForPage<WelcomePage>(), AppResources.AlreadyAccountLogin);
			return test.WaitForPage<LoginPage>();
		}

		/// <summary>
		/// Types the three account fields; one test calls it twice so that the second attempt
		/// replaces the values of the first.
		/// </summary>
		static void FillAccount(TestApp test, Page page, string email, string password, string name)
		{
			test.Type(test.Named<Entry>(page, "txtEmail"), email);
			test.Type(test.Named<Entry>(page, "txtPassword"), password);
			test.Type(test.Named<Entry>(page, "txtName"), name);
		}
	}
}
