using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace Seldania.Tests
{
	/// <summary>
	/// The other generation's home screen, which nothing in the program leads to: pushed on the main
	/// screen's navigation, it shows the panel for the user's state.
	/// </summary>
	public class HomeTests
	{
		[Fact]
		public async Task AUserWithAPhotoWaitsWithTheDaysQuoteAndArticleFromTheServer()
		{
			await using var test = await TestApp.StartAsync();
			test.Server.Store.AddQuote("en", "Love is patient.", "Paul", DateTime.UtcNow);
			test.Server.Store.AddArticle("en", "First dates", "Where to go", "A walk in the park.", DateTime.UtcNow);
			MainScreenTests.LogIn(test, await test.NewPeer("Marco", Gender.Male).RegisterAsync());
			test.WaitFor(() => App.ServiceLocator.State.User != null, "the user");
			test.OnMain(() => App.Navigation.PushAsync(new HomePage()));
			var page = test.WaitForPage<HomePage>();

			var panel = test.Named<HomeStatePanelWait>(page, "statePanelWait");
			test.WaitFor(() => panel.IsVisible, "the Wait panel");
			var shown = test.OnMain(() => ((Grid)panel.Parent).Children.Where(v => v.IsVisible).Select(v => v.StyleId).ToArray());
			Assert.Equal(new[] { "_header", "statePanelWait" }, shown);
			test.WithText(panel, "Looking for your first chat partner...");
			// The install holds no quote yet: the panel asks the server for the home content.
			test.WaitFor(() => TestApp.Descendants(panel).OfType<Label>().Any(l => ((View)l.Parent).IsVisible && l.FormattedText?.ToString().Contains("Love is patient.") == true), "the day's quote");
			test.WithText(panel, "First dates");
		}
	}
}
