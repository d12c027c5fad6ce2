/*
 * These tests check HomePage, which each test pushes by hand onto the app's navigation after the
 * user is known. For a user with a photo and no chat, it shows only the header and the wait panel,
 * then fills in the quote and article the server holds for today. For a user in a chat, it shows
 * the chat panel with the partner's message. For a user without a photo, the intro steps lead to
 * the missing-photo panel, which gives way to the wait panel once a gallery picture is uploaded.
 */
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
			// The quote and the article are dated now and stored under "en", so the server has
			// them as today's content.
			test.Server.Store.AddQuote("en", "Love is patient.", "Paul", DateTime.UtcNow);
			test.Server.Store.AddArticle("en", "First dates", "Where to go", "A walk in the park.", DateTime.UtcNow);
			MainScreenTests.LogIn(test, await test.NewPeer("Marco", Gender.Male).RegisterAsync());
			// HomePage is pushed only once the app holds the user, since the panel it picks
			// depends on the user's state.
			test.WaitFor(() => App.ServiceLocator.State.User != null, "the user");
			test.OnMain(() => App.Navigation.PushAsync(new HomePage()));
			var page = test.WaitForPage<HomePage>();

			var panel = test.Named<HomeStatePanelWait>(page, "statePanelWait");
			test.WaitFor(() => panel.IsVisible, "the Wait panel");
			// Only the visible children of the panel's grid are collected; the header and the wait
			// panel must be the only ones.
			var shown = test.OnMain(() => ((Grid)panel.Parent).Children.Where(v => v.IsVisible).Select(v => v.StyleId).ToArray());
			Assert.Equal(new[] { "_header", "statePanelWait" }, shown);
			test.WithText(panel, "Looking for your first chat partner...");
			// The install holds no quote yet: the panel asks the server for the home content.
			test.WaitFor(() => TestApp.Descendants(panel).OfType<Label>().Any(l => ((View)l.Parent).IsVisible && l.FormattedText?.ToString().Contains("Love is patient.") == true), "the day's quote");
			test.WithText(panel, "First dates");
		}

		[Fact]
		public async Task InAChatHomePageShowsTheChatPanelWithThePartnersMessage()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			// The chat is first established and the message received on ChatPage before HomePage
			// is pushed.
			var chat = await test.OpenChatAsync(anna);
			await anna.SendAsync(test.Server.Store.Chats.Single().Id, "Ciao Marco");
			ConversationTests.Push(test);
			test.WaitFor(() => test.ShownMessages(chat).Contains("Ciao Marco"), "the message on the chat page");
			test.OnMain(() => App.Navigation.PushAsync(new HomePage()));
			var page = test.WaitForPage<HomePage>();

			test.WaitFor(() => test.Named<ChatView>(page, "statePanelChat").IsVisible, "the chat panel");
			// Naming statePanelChat makes ShownMessages read the list inside HomePage's own chat
			// panel.
			test.WaitFor(() => test.ShownMessages(page, "statePanelChat").Contains("Ciao Marco"), "the message on HomePage");
		}

		[Fact]
		public async Task AfterTheGalleryUploadFromItsMissingPhotoPanelHomePageWaits()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync(withPhoto: false));
			test.WaitFor(() => App.ServiceLocator.State.User != null, "the user");
			test.OnMain(() => App.Navigation.PushAsync(new HomePage()));
			var page = test.WaitForPage<HomePage>();
			// Four Next taps and one Start tap go through the intro steps that come before the
			// panel.
			for (int step = 1; step <= 4; step++)
				test.TapButton(page, AppResources.Next);
			test.TapButton(page, AppResources.Start);

			var panel = test.Named<HomeStatePanelMissingPhoto>(page, "statePanelMissingPhoto");
			test.WaitFor(() => panel.IsVisible, "the missing photo panel");
			// The variable is set before Gallery is tapped, so the pick that follows uses this
			// 800×600 picture.
			Environment.SetEnvironmentVariable("SELDANIA_PICTURE", PhotoTests.Picture(test, Pictures.Jpeg(800, 600)));
			test.Tap(panel, AppResources.Gallery);
			test.WaitFor(() => test.Named<HomeStatePanelWait>(page, "statePanelWait").IsVisible, "the wait panel");
			// Once the wait panel shows, the missing-photo panel must be hidden, never both at
			// once.
			Assert.False(test.OnMain(() => panel.IsVisible));
		}
	}
}
