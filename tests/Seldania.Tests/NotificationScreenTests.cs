/*
 * End-to-end tests of what opening a push notification does once the user is logged in. Each test
 * fakes an opened notification through the OneSignal implementation with a single key and value.
 * It then waits for the screen that key leads to: a quote, an article or the subscription page.
 * Failing content shows an error dialog and returns to the same chat page that login produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.OneSignal;
using Xamarin.Forms;
using Xunit;

namespace Seldania.Tests
{
	/// <summary>
	/// The screens an opened notification leads to: the daily quote, the articles, the
	/// subscription.
	/// </summary>
	public class NotificationScreenTests
	{
		static void Open(string key, object value)
		{
			// The assert fails the test as soon as Deliver returns false, so a notification that
			// is never handled does not surface later as a confusing timeout.
			Assert.True(((OneSignalImplementation)OneSignal.Current).Deliver(new Dictionary<string, object> { { key, value } }, opened: true));
		}

		static async Task<(TestApp, ChatPage)> StartLoggedIn()
		{
			var test = await TestApp.StartAsync();
			// The chat page is returned with the app so tests can check that the very same
			// instance is back on top after an error closes a content page.
			var page = MainScreenTests.LogIn(test, await test.NewPeer("Marco", Gender.Male).RegisterAsync());
			return (test, page);
		}

		/// <summary>
		/// The label whose spans show the text (the quote page's Close and Share).
		/// </summary>
		static Label Spanned(TestApp test, Page page, string text)
		{
			// Only labels built from spans have FormattedText; plain-text labels yield null and
			// the "== true" comparison skips them.
			return test.WaitFor(() => TestApp.Descendants(page).OfType<Label>().FirstOrDefault(l => l.FormattedText?.ToString().Contains(text) == true), text);
		}

		[Fact]
		public async Task AQuoteNotificationShowsThatQuoteAndSharingItSharesItsText()
		{
			var (test, chat) = await StartLoggedIn();
			// A deconstructed tuple cannot be declared with await using, so the app is re-bound
			// here and disposed when the test ends.
			await using var _ = test;
			// Adding a quote for today first means the older quote can only appear if the
			// notification's id picks it over today's.
			test.Server.Store.AddQuote("en", "Today's quote", null, DateTime.UtcNow);
			var quote = test.Server.Store.AddQuote("en", "Love is patient.", "Paul", DateTime.UtcNow.AddDays(-3));

			Open("quote", quote.Id);
			var page = test.WaitForPage<DailyQuotePage>();
			test.WithText(page, "Love is patient.");
			test.WithText(page, "Paul");

			test.Tap(Spanned(test, page, "Share"));
			// Sharing closes the quote page, which is why the chat page comes back before the
			// shared message is checked.
			test.WaitForPage<ChatPage>();
			test.WaitFor(() => Plugin.Share.CrossShare.Shared.Any(m => m.Text.StartsWith("Love is patient. (Paul)")), "the shared quote");
		}

		[Fact]
		public async Task AnUnknownQuoteShowsTheErrorAndReturnsToTheChatPage()
		{
			var (test, chat) = await StartLoggedIn();
			await using var _ = test;

			// No quote was added in this test, so id 99 matches nothing.
			Open("quote", 99);
			test.WaitForPage<DailyQuotePage>();
			test.Answer("Could not load the content. Please try again.", "OK");
			Assert.Same(chat, test.WaitForPage<ChatPage>());
		}

		[Fact]
		public async Task AnArticleNotificationLoadsTheArticlePageAndAFailingOneShowsTheErrorAndCloses()
		{
			var (test, chat) = await StartLoggedIn();
			await using var _ = test;
			var article = test.Server.Store.AddArticle("en", "First dates", "Where to go", "A walk in the park.", DateTime.UtcNow);

			Open("article", article.Id);
			var page = test.WaitForPage<ArticlesPage>();
			var web = test.WebView(page);
			test.WaitFor(() => web.Html?.Contains("A walk in the park.") == true, "the article page");
			// The spinners are hidden through their parent views. An empty set of indicators also
			// passes.
			test.WaitFor(() => TestApp.Descendants(page).OfType<ActivityIndicator>().All(a => !((View)a.Parent).IsVisible), "the spinner to go");

			// Pops the loaded article from the main thread so that the second notification starts
			// again from the chat page.
			test.OnMain(() => App.Navigation.PopAsync());
			test.WaitForPage<ChatPage>();
			Open("article", 42);
			test.WaitForPage<ArticlesPage>();
			test.Answer("Could not load the content. Please try again.", "OK");
			Assert.Same(chat, test.WaitForPage<ChatPage>());
		}

		[Fact]
		public async Task ASubscribeNotificationShowsThePriceAndAPurchaseIsAnsweredUnpaid()
		{
			// Environment variables are process-wide, so the price is set before the app starts.
			// It is cleared in finally so later tests in the same process do not inherit it.
			Environment.SetEnvironmentVariable("SELDANIA_BILLING_PRICE", "4,99 €");
			try
			{
				var (test, chat) = await StartLoggedIn();
				await using var _ = test;

				Open("subscribe", true);
				var page = test.WaitForPage<SubscribePage>();
				test.TapButton(page, "Get 1 month - 4,99 €");
				test.Answer("The payment failed. Please try again.", "OK");
				// A failed purchase keeps the same subscribe page rather than leaving it.
				Assert.Same(page, test.WaitForPage<SubscribePage>());
			}
			finally
			{
				Environment.SetEnvironmentVariable("SELDANIA_BILLING_PRICE", null);
			}
		}
	}
}
