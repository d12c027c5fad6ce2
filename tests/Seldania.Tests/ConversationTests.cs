// The conversation (issue 8): the app's user and a peer in one chat read and send messages, with
// emoji, the countdown, and the messages kept on the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace Seldania.Tests
{
	/// <summary>
	/// Each test starts its own server and a fresh install through TestApp, opens a chat between
	/// the logged-in user and a newly registered peer, and then drives the chat page. It checks
	/// both the cells the page lists and what the server's store holds.
	/// </summary>
	public class ConversationTests
	{
		/// <summary>
		/// One message each way. Typed text plus an emoji from the picker must reach the server as
		/// one string, and the peer's reply must be listed after it.
		/// </summary>
		[Fact]
		public async Task SentTextWithEmojiReachesThePeerAndTheReplyIsListed()
		{
			// With loggedInAs, the app starts holding the registered user's token, so it opens on
			// ChatPage without going through the login pages.
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var page = await test.OpenChatAsync(anna);
			var entry = test.Named<ChatEntry>(page, "txtEntryAndroid");

			// The trailing space matters, because the emoji picked below is appended to this text
			// to give "Hello Anna 😍".
			test.Type(entry, "Hello Anna ");
			test.Tap(test.Named<ContentView>(page, "emojiToggler"));
			// The toggler must make the picker visible before the emoji list can be tapped;
			// visibility is read on the main thread.
			Assert.True(test.OnMain(() => test.Named<ContentView>(page, "emojiPicker").IsVisible));
			test.Tap(test.Named<XScrollView>(page, "emojiList"), "😍");
			test.Complete(entry);

			// Sending is asynchronous, so the test polls the server's store instead of checking it
			// once.
			test.WaitFor(() => test.Server.Store.Messages.Any(m => m.Text == "Hello Anna 😍"), "the message on the server");
			Assert.Equal("", test.OnMain(() => entry.Text));
			// The peer's sync must return the new message among its undelivered messages, each of
			// which carries a Text field.
			var delivered = await anna.SyncAsync();
			Assert.Contains("Hello Anna 😍", delivered["UndeliveredChatMessages"].Select(m => (string)m["Text"]));

			await anna.SendAsync(test.Server.Store.Chats.Single().Id, "Ciao Marco");
			// The app learns of the reply only by syncing, and the simulated push triggers that
			// sync now.
			Push(test);
			test.WaitFor(() => test.ShownMessages(page).Contains("Ciao Marco"), "the reply in the list");
			var shown = test.ShownMessages(page);
			Assert.Equal("You are now chatting with Anna.", shown[0]);
			// The last two cells must hold the two messages in the order they were sent, after the
			// opening line in the first cell.
			Assert.Equal(new[] { "Hello Anna 😍", "Ciao Marco" }, shown.Skip(shown.Length - 2));

			// Back from Anna's profile, the page still hears the same chat.
			OtherUserTests.OpenProfile(test, page);
			// Popping the profile returns to the same ChatPage instance, which is still held in
			// page.
			test.OnMain(() => App.Navigation.PopAsync());
			test.WaitForPage<ChatPage>();
			await anna.SendAsync(test.Server.Store.Chats.Single().Id, "Come stai?");
			Push(test);
			test.WaitFor(() => test.ShownMessages(page).Contains("Come stai?"), "the message after the profile");
		}

		/// <summary>
		/// The user sends ten messages through the API and the peer sends one, so twelve cells
		/// exist including the opening line. After a restart only the last ten come back from the
		/// device, and a pull loads the other two.
		/// </summary>
		[Fact]
		public async Task StoredMessagesAreListedAfterARestartTheOlderOnesOnPull()
		{
			// Captured by the lambda so the test can send as the logged-in user over HTTP.
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var page = await test.OpenChatAsync(anna);
			var chatId = test.Server.Store.Chats.Single().Id;
			for (int i = 1; i <= 10; i++)
				await me.SendAsync(chatId, "m" + i);
			await anna.SendAsync(chatId, "Ciao");
			Push(test);
			test.WaitFor(() => test.ShownMessages(page).Contains("Ciao"), "the messages");

			// The last ten of the twelve are listed again; pulling the list down brings the rest.
			test.Restart();
			// The restarted app builds a new page, so the old reference must be replaced.
			page = test.WaitForPage<ChatPage>();
			test.WaitFor(() => test.ShownMessages(page).Contains("Ciao"), "the stored messages after the restart");
			Assert.Equal(new[] { "m2", "m3", "m4", "m5", "m6", "m7", "m8", "m9", "m10", "Ciao" }, test.ShownMessages(page));
			// SendRefreshing acts as the pull-down gesture on the message list.
			test.OnMain(() => ((IListViewController)test.Named<ListView>(test.Named<ChatView>(page, "panelChat"), "lstMessages")).SendRefreshing());
			test.WaitFor(() => test.ShownMessages(page).Length == 12, "the older messages");
			Assert.Equal(new[] { "You are now chatting with Anna.", "m1" }, test.ShownMessages(page).Take(2));
		}

		/// <summary>
		/// Nine own messages in a row: the tenth needs a confirmation, and the eleventh is stopped
		/// by the app.
		/// </summary>
		[Fact]
		public async Task PastTheConsecutiveLimitNothingIsSent()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var page = await test.OpenChatAsync(anna);
			var chatId = test.Server.Store.Chats.Single().Id;
			for (int i = 1; i <= 9; i++)
				await me.SendAsync(chatId, "m" + i);
			Push(test);
			test.WaitFor(() => test.ShownMessages(page).Contains("m9"), "nine messages in a row");
			var entry = test.Named<ChatEntry>(page, "txtEntryAndroid");

			// The tenth asks first; declined, it stays in the entry.
			test.Type(entry, "tenth");
			test.Complete(entry);
			test.Answer("This is the last one", "No");
			Assert.Equal("tenth", test.OnMain(() => entry.Text));
			// Declining sends nothing, so the server still holds only the nine messages.
			Assert.Equal(9, test.Server.Store.Messages.Length);

			// The send icon is a second way to send and asks the same question.
			test.Tap(test.Named<View>(page, "sendIcon"));
			test.Answer("This is the last one", "Yes");
			test.WaitFor(() => test.ShownMessages(page).Contains("tenth"), "the tenth message");

			// The eleventh is refused before reaching the server.
			test.Type(entry, "eleventh");
			test.Complete(entry);
			// The eleventh message never leaves the app, so the server count stays at 10.
			test.Answer("You have sent 10 messages in a row. Please wait for Anna to reply.", "OK");
			Assert.Equal(10, test.Server.Store.Messages.Length);
			Assert.Equal("eleventh", test.OnMain(() => entry.Text));
		}

		[Fact]
		public async Task ASendTheServerRefusesAsTooManyPutsTheTextBack()
		{
			// The app logs in with a limit of 20; the server then lowers it to 10.
			await using var test = await TestApp.StartAsync(o => o.MaxConsecutiveMessages = 20);
			var me = await test.NewPeer("Marco", Gender.Male).RegisterAsync();
			MainScreenTests.LogIn(test, me);
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var page = await test.OpenChatAsync(anna);
			var chatId = test.Server.Store.Chats.Single().Id;
			// The limit is lowered after login, so the app still checks against 20 while the
			// server refuses at 10.
			test.Server.Options.MaxConsecutiveMessages = 10;
			for (int i = 1; i <= 10; i++)
				await me.SendAsync(chatId, "m" + i);

			var entry = test.Named<ChatEntry>(page, "txtEntryAndroid");
			test.Type(entry, "one more");
			test.Complete(entry);
			// The dialog quotes the app's own limit of 20, not the server's limit of 10.
			test.Answer("You have sent 20 messages in a row. Please wait for Anna to reply.", "OK");
			Assert.Equal("one more", test.OnMain(() => entry.Text));
			Assert.Equal(10, test.Server.Store.Messages.Length);
		}

		/// <summary>
		/// With a 30-minute chat, the countdown is already under an hour, so it shows 00:29 or
		/// 00:30 and starts pulsing at once.
		/// </summary>
		[Fact]
		public async Task TheCountdownShowsTheTimeLeftAndPulsesInTheLastHour()
		{
			await using var test = await TestApp.StartAsync(o => o.ChatMinutes = 30, t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var page = await test.OpenChatAsync(anna);
			var countdown = test.Named<StackLayout>(page, "_countdown");

			// The probe returns null until the countdown is visible, and then returns the text of
			// its first child label.
			var shown = test.WaitFor(() => countdown.IsVisible ? ((Label)countdown.Children[0]).Text : null, "the countdown");
			Assert.Matches("^00:(29|30):[0-5][0-9]$", shown);
			test.WaitFor(() => countdown.AnimationIsRunning("loop"), "the pulse");
		}

		/// <summary>
		/// The push the server sends on a new message: the app syncs.
		/// </summary>
		internal static void Push(TestApp test)
		{
			// Delivering an empty payload is enough to make the app sync.
			test.OnMain(() => ((Com.OneSignal.OneSignalImplementation)Com.OneSignal.OneSignal.Current).Deliver(new Dictionary<string, object>(), false));
		}

	}
}
