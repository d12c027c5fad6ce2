/*
 * Side-menu page whose taps close the menu, then open the profile or settings page, share a
 * message or open the support link. Profile and settings first trim the master navigation stack
 * down to two pages, then push the new page. Each handler has its own volatile flag, so a repeat
 * tap is ignored while that handler's work is still running.
 */
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{
	public partial class SideMenu : ContentPage
	{
		private readonly INavigation _navigation;

		private volatile bool _executingMyProfileTapped;
		private volatile bool _executingSettingsTapped;
		private volatile bool _executingShareTapped;
		private volatile bool _executingHelpTapped;

		public SideMenu(INavigation navigation)
		{
			InitializeComponent();

			lblVersion.Text = "v. " + App.ServiceLocator.Platform.GetBuildNumber();
			_navigation = navigation;
		}

		private async void HandleMyProfileTapped(Object source, EventArgs args)
		{
			CloseMenu();

			// Skips the push when a profile page is already marked active, so the same page is not
			// stacked twice.
			if (!_executingMyProfileTapped && !MyProfile.IsActive)
			{
				try
				{
					_executingMyProfileTapped = true;

					// Pop To Top if there are multiple pages on the stack inside Master
					await PopToChatPage();

					await _navigation.PushAsync(new MyProfile());
				}
				finally
				{
					_executingMyProfileTapped = false;
				}
			}
		}

		private async void HandleSettingsTapped(Object source, EventArgs args)
		{
			CloseMenu();

			if (!_executingSettingsTapped && !Settings.IsActive)
			{
				try
				{
					_executingSettingsTapped = true;

					// Pop To Top if there are multiple pages on the stack inside Master
					await PopToChatPage();

					await _navigation.PushAsync(new Settings());
				}
				finally
				{
					_executingSettingsTapped = false;
				}
			}
		}

		private async Task PopToChatPage()
		{
			var nav = RootPage.Current.MasterNavigation;

			// With five pages, i runs 2 then 1, and each pass removes the second-to-last page,
			// which leaves three pages. PopAsync then drops the top page, leaving the first two.
			for (int i = nav.NavigationStack.Count - 3; i > 0; i--)
			{
				var page = nav.NavigationStack[nav.NavigationStack.Count - 2];
				nav.RemovePage(page);
			}
			if (nav.NavigationStack.Count > 2)
				await nav.PopAsync(false);
		}

		private async void HandleShareTapped(Object source, EventArgs args)
		{
			CloseMenu();

			if (!_executingShareTapped)
			{
				try
				{
					_executingShareTapped = true;

					await CrossShare.Current.Share(new ShareMessage
					{
						Title = AppResources.ShareTitle,
						Text = AppResources.ShareText,
						Url = App.ServiceLocator.Configuration.ShareUrl,
					}, null);
				}
				finally
				{
					_executingShareTapped = false;
				}
			}
		}

		private void HandleHelpTapped(Object source, EventArgs args)
		{
			CloseMenu();

			if (!_executingHelpTapped)
			{
				try
				{
					_executingHelpTapped = true;

					Device.OpenUri(new Uri(App.ServiceLocator.Configuration.SupportUrl));
				}
				finally
				{
					_executingHelpTapped = false;
				}
			}
		}

		private void CloseMenu()
		{
			// When the menu is hidden, it is briefly shown, so the assignment below is always a
			// change from true to false.
			if (!RootPage.Current.IsPresented)
				RootPage.Current.IsPresented = true;

			RootPage.Current.IsPresented = false;
		}
	}
}
