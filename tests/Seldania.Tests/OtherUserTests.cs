// The other user (issue 9): the app's user and a peer in one chat like each other, end the chat,
// and the app's user views the peer's profile, reports and blocks them.
extern alias server;
using System;
using System.Linq;
using System.Threading.Tasks;
using ImageCircle.Forms.Plugin.Abstractions;
using server::Seldania.Server;
using Xamarin.Forms;
using Xunit;
using S = server::Seldania;

namespace Seldania.Tests
{
	/// <summary>
	/// Each test logs the app in as one fresh peer, registers a second peer and, in most tests,
	/// opens their shared chat through OpenChatAsync.
	/// </summary>
	public class OtherUserTests
	{
		[Fact]
		public async Task WhenBothLikeEachSeesTheOthersPhoto()
		{
			Peer me = null;
			// The login callback assigns the app user's peer to me, so the test can later use its
			// id in API calls.
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var page = await test.OpenChatAsync(anna);
			var chatId = test.Server.Store.Chats.Single().Id;

			// The peer reveals first, so the app user's like on the next steps completes a mutual
			// like.
			await anna.CallAsync("GET", "/api/v1/chat/" + chatId + "/reveal/");
			test.Tap(test.Named<Label>(page, "btnLike"));
			test.Answer("Do you like Anna?", "Yes");
			test.WaitFor(() => HeaderPhoto(test, page), "Anna's photo in the header");
			test.WaitFor(() => !test.Named<Label>(page, "btnLike").IsVisible, "the like button gone");
			test.WaitFor(() => test.ShownMessages(page).Contains("You like each other: photos revealed!"), "the reveal notice");
			// After the mutual like, the server also hands the app user's photo to the peer.
			Assert.NotNull((string)(await anna.CallAsync("GET", "/api/v1/user/" + me.Id + "/"))["Photo"]);

			var profile = OpenProfile(test, page);
			test.WaitFor(() => TestApp.Descendants(profile).OfType<Image>().FirstOrDefault(i => i.IsVisible && i.Source is StreamImageSource), "the photo on the profile");

			// While Anna's profile is shown she ends the chat and Giulia is matched; once both
			// like, the header shows Giulia's photo.
			var giulia = await test.NewPeer("Giulia", Gender.Female).RegisterAsync(withPhoto: false);
			// The second peer uploads a 30-pixel-wide picture so the header check further on can
			// tell it apart from the first peer's photo by width alone.
			await giulia.CallAsync("POST", "/api/v1/user/myphoto/", Pictures.JpegBase64(30, 40));
			// The first peer ends the chat from her side while the profile page is still open; the
			// server then files a new match request for the app user.
			await anna.CallAsync("GET", "/api/v1/chat/" + chatId + "/next/");
			test.WaitFor(() => test.Server.Store.Users.Single(u => u.Id == me.Id).Status == S.UserStatus.MatchRequested, "a new chat request");
			await giulia.RequestChatAsync();
			var newChatId = test.Server.Store.Chats.Single(c => c.IsOpen).Id;
			test.WaitFor(() => App.ServiceLocator.State.CurrentChat?.Id == newChatId, "the app to get the chat with Giulia");
			// The back glyph leaves the profile, so the like button is tapped on the chat page
			// that now holds the new chat.
			test.Tap(profile, "\uE5C4");
			test.WaitForPage<ChatPage>();
			await giulia.CallAsync("GET", "/api/v1/chat/" + newChatId + "/reveal/");
			// The lambda yields null until the like label is visible again, so the tap waits for
			// the new chat's button.
			test.Tap(test.WaitFor(() => test.Named<Label>(page, "btnLike") is Label like && like.IsVisible ? like : null, "the like button"));
			// Width decodes the header image; 30 pixels identifies the second peer's photo.
			test.WaitFor(() => HeaderPhoto(test, page) is StreamImageSource photo && Width(photo) == 30, "Giulia's photo in the header");
		}

		[Fact]
		public async Task WhenOneLikesThePhotoStaysHiddenAndTheProfileSaysWhy()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			await anna.CallAsync("PUT", "/api/v1/user/me/", new { Name = "Anna", Description = "Loves the sea" });
			var page = await test.OpenChatAsync(anna);

			test.Tap(test.Named<Label>(page, "btnLike"));
			test.Answer("Do you like Anna?", "Yes");
			// Which flag the like sets depends on which side of the chat the app user holds, so
			// either one is accepted.
			test.WaitFor(() => test.Server.Store.Chats.Single().RevealedA || test.Server.Store.Chats.Single().RevealedB, "the like on the server");
			test.WaitFor(() => test.ShownMessages(page).Contains("You like Anna."), "the like notice");
			// HeaderPhoto returns null when the header image is hidden, so null here means the
			// photo stays covered.
			Assert.Null(test.OnMain(() => HeaderPhoto(test, page)));
			Assert.Null((string)(await anna.CallAsync("GET", "/api/v1/user/" + me.Id + "/"))["Photo"]);

			var profile = OpenProfile(test, page);
			test.WithText(profile, "Loves the sea");
			test.WithText(profile, "The photo is hidden.");
			var today = DateTime.Today;
			// The expected age is the year difference from 1995, less one while today is still
			// before that year's birthday: a current year of 2030 gives 34 before the birthday and
			// 35 from it on.
			test.WithText(profile, (today.Year - 1995 - (today < new DateTime(today.Year, 5, 5) ? 1 : 0)) + " years old");
			test.Tap(profile, "You will see the photo when you both like each other.");
			test.Answer("Photo hidden", "OK");
		}

		[Fact]
		public async Task EndingTheChatBringsBothBackToWaiting()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var page = await test.OpenChatAsync(anna);

			test.Tap(page, "End chat");
			test.Answer("End the chat with Anna?", "Yes");
			test.WaitFor(() => test.Named<ChatStateWait>(page, "panelWait").IsVisible, "the wait panel");
			// The chat panel is read on the main thread because it is a UI element.
			Assert.False(test.OnMain(() => test.Named<ChatView>(page, "panelChat").IsVisible));
			var chat = test.Server.Store.Chats.Single();
			Assert.False(chat.IsOpen);
			// Ending the chat by hand records the same end kind as the peer's "next" call.
			Assert.Equal(ChatEndKind.Next, chat.EndKind);
			Assert.Equal(S.UserStatus.Idle, test.Server.Store.Users.Single(u => u.Id == anna.Id).Status);
			// Only the app user is re-queued for matching; the peer who did not end the chat stays
			// idle.
			test.WaitFor(() => test.Server.Store.Users.Single(u => u.Id == me.Id).Status == S.UserStatus.MatchRequested, "a new chat request");
		}

		[Fact]
		public async Task ReportingRecordsTheChosenReason()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var profile = OpenProfile(test, await test.OpenChatAsync(anna));

			// Dismissing the reasons reports nothing.
			test.Tap(profile, "Report user");
			test.Answer("Do you want to report Anna?", "Yes");
			// The reasons dialog is dismissed without a choice. The Single on the reports below
			// then shows that this first attempt stored nothing.
			test.WaitForDialog("Spam").Dismiss();
			test.Tap(profile, "Report user");
			test.Answer("Do you want to report Anna?", "Yes");
			// Choosing "Spam" is stored as ReportReason.Spammer.
			test.Answer("Spam", "Spam");
			test.WaitForDialog("Thank you. Anna has been reported.");
			var report = test.Server.Store.Reports.Single();
			Assert.Equal((me.Id, anna.Id, S.ReportReason.Spammer), (report.ReporterUserId, report.UserId, report.Reason));
		}

		[Fact]
		public async Task BlockingEndsTheChatAndTheTwoAreNotPairedAgain()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var page = await test.OpenChatAsync(anna);
			var profile = OpenProfile(test, page);

			test.Tap(profile, "Block user");
			test.Answer("Do you want to block Anna?", "Yes");
			test.Answer("Anna has been blocked.", "OK");
			Assert.Equal(ChatEndKind.Block, test.Server.Store.Chats.Single().EndKind);

			// After the block, both users ask for a chat again. Only the blocked chat exists
			// afterwards, and both stay in MatchRequested, so they were not paired again.
			await me.RequestChatAsync();
			await anna.RequestChatAsync();
			Assert.Single(test.Server.Store.Chats);
			Assert.All(test.Server.Store.Users, u => Assert.Equal(S.UserStatus.MatchRequested, u.Status));
		}

		/// <summary>
		/// Taps the other user's name in the chat header; their profile opens and loads.
		/// </summary>
		internal static UserPage OpenProfile(TestApp test, ChatPage page)
		{
			// The tap targets the text "Anna", so this helper only works when the chat partner
			// carries that name.
			test.Tap(test.Named<Grid>(page, "navigationBar"), "Anna");
			var profile = test.WaitForPage<UserPage>();
			// The view model clears IsBusy once the profile data has loaded; returning earlier
			// would let the texts be checked against an empty page.
			test.WaitFor(() => !((BaseViewModel)profile.BindingContext).IsBusy, "the profile");
			return profile;
		}

		static ImageSource HeaderPhoto(TestApp test, ChatPage page)
		{
			// Single throws if the header holds no circle image or more than one. A hidden image
			// is reported as null rather than as its stale source.
			var image = TestApp.Descendants(test.Named<Grid>(page, "navigationBar")).OfType<CircleImage>().Single();
			return image.IsVisible ? image.Source : null;
		}

		static int Width(StreamImageSource photo)
		{
			// Blocks on the stream task and decodes it with SkiaSharp; the bitmap is disposed
			// after its width is read.
			using (var bitmap = SkiaSharp.SKBitmap.Decode(photo.Stream(System.Threading.CancellationToken.None).Result))
				return bitmap.Width;
		}

	}
}
