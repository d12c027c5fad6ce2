/*
 * UI tests of the profile photo flow for a user with no photo, a refused photo or an existing one.
 * A missing photo shows a panel on the chat page, with a tutorial that leads to an upload step. A
 * picture file written to the test folder is handed to the app through an environment variable
 * before Gallery or Camera is chosen. Each test then checks the server's store for the resized
 * photo and the user's status. The Shown and Showing helpers find a button or label by exact text,
 * but only while it and every ancestor below the root are visible.
 */
extern alias server;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using ServerPhotoStatus = server::Seldania.UserPhotoStatus;
using ServerUserStatus = server::Seldania.UserStatus;

namespace Seldania.Tests
{
	public class PhotoTests
	{
		[Fact]
		public async Task TutorialGoesNextAndBackThenLeadsToTheUploadBody()
		{
			// Registering without a photo is what makes the missing-photo panel appear.
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync(withPhoto: false));
			var panel = MissingPhotoPanel(test);
			Shown(test, panel, AppResources.Tutorial1);
			test.Tap(Shown(test, panel, AppResources.Next));
			Shown(test, panel, AppResources.Tutorial2);
			test.Tap(Shown(test, panel, AppResources.Back));
			Shown(test, panel, AppResources.Tutorial1);
			// From the first tutorial step, five Next taps pass steps two to five and land on the
			// upload body, where the fifth step must no longer be visible.
			for (int step = 1; step <= 5; step++)
				test.Tap(Shown(test, panel, AppResources.Next));
			Shown(test, panel, AppResources.UploadPhotoToContinue);
			Assert.False(test.OnMain(() => IsShown(panel, AppResources.Tutorial5)));
		}

		[Fact]
		public async Task GalleryPhotoIsUploadedResizedAndAChatIsRequested()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync(withPhoto: false));
			var panel = MissingPhotoPanel(test);
			// The menu stays closed while the photo is missing.
			test.Tap(test.WithText(test.WaitForPage<ChatPage>(), "\uF0C9"));
			// The menu glyph is tapped, but IsPresented stays false because the photo is still
			// missing.
			Assert.False(test.OnMain(() => RootPage.Current.IsPresented));

			test.Tap(Shown(test, panel, AppResources.Close));
			test.Tap(Shown(test, panel, AppResources.SelectPhoto));
			// The picture path is set before Gallery is chosen, because choosing it is what reads
			// the file.
			Environment.SetEnvironmentVariable("SELDANIA_PICTURE", Picture(test, Pictures.Jpeg(800, 600)));
			test.Answer(AppResources.SelectPhoto, AppResources.Gallery);

			test.WaitFor(() => !panel.IsVisible, "the missing photo panel to go");
			var user = test.Server.Store.Users.Single();
			Assert.NotEqual(ServerPhotoStatus.Missing, user.PhotoStatus);
			// Matching may already have begun by the time the store is read, so either status is
			// accepted.
			Assert.Contains(user.Status, new[] { ServerUserStatus.MatchRequested, ServerUserStatus.Matching });
			// The longer side is scaled to the upload limit and the other side follows the ratio.
			// 800x600 gives a height of 225 only with a limit of 300, which is the same limit that
			// turns 200x500 into 120x300 in the camera test.
			using (var photo = SkiaSharp.SKBitmap.Decode(Convert.FromBase64String(user.Photo)))
				Assert.Equal((Globals.MAX_SIZE_PHOTO_UPLOAD, 225), (photo.Width, photo.Height));
		}

		[Fact]
		public async Task RefusedPermissionOrAFileThatIsNoPictureUploadsNothing()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: t => t.NewPeer("Marco", Gender.Male).RegisterAsync(withPhoto: false));
			var panel = MissingPhotoPanel(test);
			test.Tap(Shown(test, panel, AppResources.Close));
			// The file holds plain text, so once permission is granted the app rejects it as a
			// picture.
			Environment.SetEnvironmentVariable("SELDANIA_PICTURE", Picture(test, System.Text.Encoding.UTF8.GetBytes("no picture here")));

			// Denying the Photos permission makes the gallery choice end in the no-permission
			// dialog before any file is read.
			Environment.SetEnvironmentVariable("SELDANIA_DENIED_PERMISSIONS", "Photos");
			test.Tap(Shown(test, panel, AppResources.SelectPhoto));
			test.Answer(AppResources.SelectPhoto, AppResources.Gallery);
			test.Answer(AppResources.MessageErrorGalleryNoPermission, AppResources.Ok);

			// With the permission restored, the same non-picture file now reaches the photo check
			// and gets the no-face error.
			Environment.SetEnvironmentVariable("SELDANIA_DENIED_PERMISSIONS", null);
			test.Tap(Shown(test, panel, AppResources.SelectPhoto));
			test.Answer(AppResources.SelectPhoto, AppResources.Gallery);
			test.Answer(AppResources.MessageErrorPhotoNoFace, AppResources.Ok);

			var user = test.Server.Store.Users.Single();
			Assert.Null(user.Photo);
			// Neither attempt uploads anything, so the user stays Idle and the panel stays up.
			Assert.Equal(ServerUserStatus.Idle, user.Status);
			Assert.True(test.OnMain(() => panel.IsVisible));
		}

		[Fact]
		public async Task RefusedPhotoSkipsTheTutorial()
		{
			await using var test = await TestApp.StartAsync(loggedInAs: async t =>
			{
				var peer = await t.NewPeer("Marco", Gender.Male).RegisterAsync(withPhoto: false);
				// Store.Lock is taken while the photo status is changed, so the server is not
				// reading the user at the same moment.
				lock (t.Server.Store.Lock)
					t.Server.Store.Users.Single().PhotoStatus = ServerPhotoStatus.NotApproved;
				return peer;
			});
			var panel = MissingPhotoPanel(test);
			Shown(test, panel, AppResources.PhotoNotApproved);
			Assert.False(test.OnMain(() => IsShown(panel, AppResources.Tutorial1)));
		}

		[Fact]
		public async Task ProfileChangesThePhotoWithTheCamera()
		{
			// The approval delay of 3600 seconds keeps the photo pending for the whole test, which
			// is why the profile shows the pending-approval text.
			await using var test = await TestApp.StartAsync(o => o.PhotoApprovalSeconds = 3600, t => t.NewPeer("Marco", Gender.Male).RegisterAsync());
			var chat = test.WaitForPage<ChatPage>();
			test.WaitFor(() => test.Named<ChatStateWait>(chat, "panelWait").IsVisible, "the wait panel");
			// The current photo is kept so the wait below can tell when the server holds a
			// different one.
			var before = test.Server.Store.Users.Single().Photo;
			test.Tap(test.WithText(chat, "\uF0C9"));
			test.Tap(test.OnMain(() => RootPage.Current.Master), AppResources.MyProfile);
			var profile = test.WaitForPage<MyProfile>();
			test.WaitFor(() => TestApp.Descendants(profile).OfType<Image>().FirstOrDefault(i => i.Source is StreamImageSource), "the photo on the profile");
			test.WithText(profile, AppResources.PendingPhotoApproval);

			Environment.SetEnvironmentVariable("SELDANIA_PICTURE", Picture(test, Pictures.Jpeg(200, 500)));
			test.Tap(profile, AppResources.ChangePhoto);
			test.Answer(AppResources.SelectPhoto, AppResources.Camera);

			// SingleOrDefault yields null until the stored photo differs from the one read before
			// the change.
			var user = test.WaitFor(() => test.Server.Store.Users.SingleOrDefault(u => u.Photo != before), "the new photo on the server");
			using (var photo = SkiaSharp.SKBitmap.Decode(Convert.FromBase64String(user.Photo)))
				Assert.Equal((120, Globals.MAX_SIZE_PHOTO_UPLOAD), (photo.Width, photo.Height));
			test.WaitFor(() => ((MyProfileViewModel)profile.BindingContext).Photo == user.Photo, "the profile to show the new photo");
		}

		static ChatStateMissingPhoto MissingPhotoPanel(TestApp test)
		{
			var panel = test.Named<ChatStateMissingPhoto>(test.WaitForPage<ChatPage>(), "panelMissingPhoto");
			test.WaitFor(() => panel.IsVisible, "the missing photo panel");
			return panel;
		}

		internal static string Picture(TestApp test, byte[] content)
		{
			// CreateDirectory does nothing if the folder already exists. The random GUID name
			// keeps files from separate calls apart.
			Directory.CreateDirectory(test.Folder);
			var file = Path.Combine(test.Folder, Guid.NewGuid().ToString("N") + ".jpg");
			File.WriteAllBytes(file, content);
			return file;
		}

		/// <summary>
		/// The button or label with the text whose every parent up to the root is visible.
		/// </summary>
		static View Shown(TestApp test, Element root, string text)
		{
			return test.WaitFor(() => Showing(root, text), "\"" + text + "\" shown");
		}

		static bool IsShown(Element root, string text)
		{
			return Showing(root, text) != null;
		}

		static View Showing(Element root, string text)
		{
			// A view matches on an exact Button or Label text. It and each ancestor up to, but not
			// including, root must be visible; ancestors that are not VisualElements are skipped
			// by the check.
			return TestApp.Descendants(root).OfType<View>().FirstOrDefault(v => (v is Button b && b.Text == text || v is Label l && l.Text == text)
				&& Enumerable.Repeat<Element>(v, 1).Concat(Ancestors(v, root)).All(e => !(e is VisualElement ve) || ve.IsVisible));
		}

		static System.Collections.Generic.IEnumerable<Element> Ancestors(Element e, Element root)
		{
			// Walks up the parents and stops before root or at the top of the tree, so root itself
			// is never yielded.
			for (e = e.Parent; e != null && e != root; e = e.Parent)
				yield return e;
		}
	}
}
