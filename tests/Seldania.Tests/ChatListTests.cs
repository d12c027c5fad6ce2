// The other generation's store and its screens (issue 17): the chat list, over the repository
// that SQLite keeps and the chats and photos the server gives, and the photo page.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace Seldania.Tests
{
	public class ChatListTests
	{
		static ListView List(TestApp test, ChatListPage page)
		{
			return test.Named<ListView>(page, "lstChats");
		}

		/// <summary>
		/// The rows the list made from its items (to be called on the main thread).
		/// </summary>
		static Cell[] Rows(ListView list)
		{
			return ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToArray();
		}

		static string NameOf(Cell row)
		{
			return TestApp.Descendants(row).OfType<Label>().First().Text;
		}

		static ImageSource PhotoOf(Cell row)
		{
			return TestApp.Descendants(row).OfType<CircleImage>().Single().Source;
		}

		[Fact]
		public async Task TheChatListShowsTheUsersChatsFromTheServerAndATapOpensTheChat()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var anna = await test.NewPeer("Anna", Gender.Female).RegisterAsync();
			var sofia = await test.NewPeer("Sofia", Gender.Female).RegisterAsync();

			// A first chat with Anna, where both like each other (so her photo shows to Marco),
			// which she ends; then a chat with Sofia.
			var chatPage = await test.OpenChatAsync(anna);
			var first = test.Server.Store.Chats.Single();
			await anna.CallAsync("GET", "/api/v1/chat/" + first.Id + "/reveal/");
			test.Tap(test.Named<Label>(chatPage, "btnLike"));
			test.Answer("Do you like Anna?", "Yes");
			test.WaitFor(() => first.RevealedA && first.RevealedB, "both likes");
			await anna.CallAsync("GET", "/api/v1/chat/" + first.Id + "/next/");
			await sofia.RequestChatAsync();
			test.WaitFor(() => test.Server.Store.Chats.Length == 2, "the chat with Sofia");

			test.OnMain(() => DependencyService.Get<INavigationService>().NavigateToChatList());
			var page = test.WaitForPage<ChatListPage>();
			Assert.Equal("My dates", page.Title);
			var list = List(test, page);
			var names = test.WaitFor(() => Rows(list).Length == 2 ? Rows(list).Select(NameOf).ToArray() : null, "both chats in the list");
			Assert.Equal(new[] { "Sofia", "Anna" }, names);
			test.WaitFor(() => PhotoOf(Rows(list)[1]) is StreamImageSource, "Anna's photo");
			Assert.Null(test.OnMain(() => PhotoOf(Rows(list)[0])));
			// Each row tells when its chat was last active (its start, while no message came).
			Assert.All(test.OnMain(() => Rows(list).Select(r => TestApp.Descendants(r).OfType<Label>().ElementAt(1).Text).ToArray()), date => Assert.False(string.IsNullOrEmpty(date)));
			Assert.False(test.OnMain(() => TestApp.Descendants(page).OfType<Label>().Single(l => l.Text == "You have no chats yet.").IsVisible));

			// The chats are in the device's store: the repository, on SQLite.
			var stored = test.OnMain(() => DependencyService.Get<IRepository>().Chats.GetAll(me.Id).Select(c => c.UserName).ToArray());
			Assert.Equal(new[] { "Sofia", "Anna" }, stored);

			test.OnMain(() => list.NotifyRowTapped(1));
			test.WaitForPage<ChatPage>();
		}

		[Fact]
		public void AnOlderChatShowsItsDateWithoutTheWeekday()
		{
			var date = DateTime.UtcNow.AddDays(-3);
			var shown = new LastMessageDateConverter().Convert(date, typeof(string), null, CultureInfo.InvariantCulture);
			Assert.Equal(date.ToLocalTime().ToString("dd MMMM yyyy", CultureInfo.InvariantCulture), shown);
			Assert.Equal("MMMM d, yyyy", Helper.GetLongDatePatternWithoutWeekday(new CultureInfo("en-US")));
		}

		[Fact]
		public async Task WithNoChatsTheListSaysSo()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: async t => await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			test.WaitForPage<ChatPage>();

			test.OnMain(() => DependencyService.Get<INavigationService>().NavigateToChatList());
			var page = test.WaitForPage<ChatListPage>();
			test.WithText(page, "You have no chats yet.");
			Assert.Empty(test.OnMain(() => Rows(List(test, page))));
		}

		[Fact]
		public async Task ThePhotoPageShowsTheUsersPhotoThatTheDeviceKeeps()
		{
			Peer me = null;
			await using var test = await TestApp.StartAsync(loggedInAs: async t => me = await t.NewPeer("Marco", Gender.Male).RegisterAsync());
			test.WaitForPage<ChatPage>();
			// The user's uploaded photo, kept as its file (as the upload from the home screen keeps
			// it); the store keeps it across a restart.
			var picture = Path.Combine(test.Folder, "photo.jpg");
			File.WriteAllBytes(picture, Pictures.Jpeg(60, 80));
			test.OnMain(() => DependencyService.Get<IRepository>().Photos.InsertOrReplace(me.Id, UserPhotoSize.Normal, picture));
			test.Restart();
			test.WaitForPage<ChatPage>();

			test.OnMain(() => App.Navigation.PushAsync(new UserPhotoPage(new User { Id = me.Id, Name = "Marco" })));
			var page = test.WaitForPage<UserPhotoPage>();
			Assert.Equal("Marco", test.OnMain(() => page.Title));
			var image = test.OnMain(() => TestApp.Descendants(page).OfType<Image>().Single());
			Assert.Equal(picture, test.OnMain(() => (image.Source as FileImageSource)?.File));
			Assert.Equal(1d, test.OnMain(() => image.Scale));
		}
	}
}
