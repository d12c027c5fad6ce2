/*
 * Checks that a fresh install with no login ends on the welcome page, which becomes the root of a
 * NavigationPage.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Seldania.Tests
{
	public class StartTests
	{
		[Fact]
		public async Task NewInstallShowsTheWelcomePageAfterTheWaitingPage()
		{
			await using var test = await TestApp.StartAsync();
			var welcome = test.WaitForPage<WelcomePage>();
			Assert.IsType<NavigationPage>(test.OnMain(() => Application.Current.MainPage));
			// Same instance as the waited-for page, not merely the same type.
			Assert.Same(welcome, test.OnMain(() => ((NavigationPage)Application.Current.MainPage).RootPage));
		}
	}
}
