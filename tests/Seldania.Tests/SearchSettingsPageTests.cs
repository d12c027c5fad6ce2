/*
 * UI tests of the search status and settings pages. The status page renders server HTML in a web
 * view whose link opens Settings. The settings page is pushed directly and waits until its view
 * model has loaded the filters. It then saves a changed gender filter when the page is left.
 */
extern alias server;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using ServerFilterGender = server::Seldania.FilterGender;

namespace Seldania.Tests
{
	/// <summary>
	/// The other generation's search status page and settings page.
	/// </summary>
	public class SearchSettingsPageTests
	{
		[Fact]
		public async Task TheSearchStatusPageShowsTheServersPageAndItsLinkOpensSettings()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			test.WaitForPage<ChatPage>();
			// Navigates through the registered navigation service rather than through a menu tap.
			test.OnMain(() => DependencyService.Get<INavigationService>().NavigateToSearchStatus());
			var page = test.WaitForPage<SearchStatusPage>();
			var web = test.WebView(page);
			// The default filters read as both genders, aged 18 to 60.
			test.WaitFor(() => web.Html?.Contains("Interested in Both, 18 to 60") == true, "the search status");

			Assert.True(test.OnMain(() => web.ClickLink("Change your search filters")));
			test.WaitForPage<Settings>();
		}

		[Fact]
		public async Task TheSettingsPageSavesAChangedFilterOnLeaving()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			test.WaitForPage<ChatPage>();
			test.OnMain(() => App.Navigation.PushAsync(new SettingsPage()));
			var page = test.WaitForPage<SettingsPage>();
			// The page is usable only once the minimum age has loaded as 18 and the view model is
			// no longer busy.
			test.WaitFor(() => page.BindingContext is SettingsViewModel vm && vm.FilterAgeMin == 18 && !vm.IsBusy, "the loaded filters");

			test.Tap(page, AppResources.InterestedIn);
			test.Answer(AppResources.InterestedIn, AppResources.Women);
			test.WithText(page, AppResources.Women);
			// Leaving through the back glyph saves the filter, which the store then shows as
			// Female.
			test.Tap(page, "\uE5C4");
			test.WaitForPage<ChatPage>();
			test.WaitFor(() => test.Server.Store.Users.Single().FilterGender == ServerFilterGender.Female, "the filter on the server");
		}
	}
}
