/*
 * Drives the chat screen: it watches the view model's chat state and swaps between four panels
 * (chat, wait, missing photo, expired), each overlay panel getting its own appear/disappear calls.
 * Page lifecycle hooks subscribe to view model events on appearing and unsubscribe on
 * disappearing, so handlers are attached only while the page is shown. A pulse animation runs on
 * the countdown while the view model reports the final countdown. Banner ads are rebuilt from page
 * size and state, and each rebuild schedules an interstitial. On Android an emoji picker feeds a
 * custom text entry.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
	public partial class ChatPage : KeyboardResizingAwareContentPage
	{
		#region Private Fields

		private ChatViewModel _viewModel;
		/// <summary>
		/// Static flag that other code can read; it becomes true only when a state change reports
		/// something other than Off.
		/// </summary>
		public static volatile bool IsActive;
		private bool _isPulseAnimationRunning;
		/// <summary>
		/// Last allocated size, kept so the spacer is recalculated only when the size actually
		/// changes.
		/// </summary>
		private double _currentWidth, _currentHeight;
		/// <summary>
		/// Re-entrancy guards that drop repeated taps while a navigation or like animation is still
		/// running.
		/// </summary>
		private volatile bool _executingViewUser, _executingLike;
		private ChatState _currentChatState;
		private Ad _ad;
		/// <summary>
		/// Page size at the last ad rebuild; its width decides whether a new ad is needed.
		/// </summary>
		private Size _lastPageSize;

		#endregion

		#region Constructors

		public ChatPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar (this, false);

			InitEmojiPicker();

			// Builds a mapping string that pairs a fixed color code with the app primary color's
			// hex value.
			sendIcon.ColorMapping = "DC1D3D=" + App.PrimaryColor.ToHexString();

			// Bindings
			_viewModel = new ChatViewModel (Navigation);
			_viewModel.PropertyChanged += HandleViewModelPropertyChanged;
			BindingContext = _viewModel;
			navigationBar.BindingContext = _viewModel;

			// Child Views Bindings
			panelChat.ViewModel = _viewModel;
			panelWait.BindingContext = _viewModel;
			panelMissingPhoto.BindingContext = _viewModel;

		}
		#endregion

		#region Private Methods

		private void InitEmojiPicker()
		{
			// The picker exists only on Android, and the item list is built once because
			// ItemsSource is filled only while it is null.
			if (Device.OS == TargetPlatform.Android) {
				emojiToggler.IsVisible = true;

				if (emojiList.ItemsSource == null) {
					var emojis =
						"😀 😁 😂 😃 😅 😉 😋 😊 😍 😘 😜 😎 😏 " +
						"😐 😑 😒 😳 😞 😡 😔 😕 😣 😩 😤 😮 😱 " +
						"😨 😢 😪 😓 😭 😴 💩 😈 👿 🐵 🙈 🙉 🙊 " +
						"👍 👎 🙏 👏 👋 👌 🔥 🎉 🎶 ❤️ 💔 💕 💓 " +
						"💋 🌹 💐 💯";

					// Splitting on single spaces with RemoveEmptyEntries yields one string per
					// emoji.
					emojiList.ItemsSource = emojis.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
				}
			}
		}

		private void HandleEmojiTapped(object sender, EventArgs e)
		{
			// The tapped item must be a ContentView wrapping a Label, whose text is inserted into
			// the Android entry.
			var emoji = ((sender as ContentView).Content as Label).Text;
			if (txtEntryAndroid != null) {
				txtEntryAndroid.InsertText(emoji);
			}
		}

		private void HandleEmojiPickerToggled(object sender, EventArgs e)
		{
			if (Device.OS == TargetPlatform.Android && txtEntryAndroid != null) {
				emojiPicker.IsVisible = !emojiPicker.IsVisible;
				// Opening the picker shows the cursor so the insertion point stays visible.
				if (emojiPicker.IsVisible) {
					txtEntryAndroid.ShowCursor();
				}
			}
		}

		void HandleViewModelPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			// Only the countdown flag matters here; every other property change is ignored.
			if (e.PropertyName == "IsFinalCountdown")
			{
				RefreshCountdownAnimation ();
			}
		}

		private void RefreshCountdownAnimation()
		{
			if (_viewModel.IsFinalCountdown)
			{
				StartPulse (_countdown);
			}
			else
			{
				StopPulse (_countdown);
			}
		}

		/// <summary>
		/// Loops a 1000 ms cycle at 16 ms per frame: scale goes 1 to 1.2 in the first 30% (300 ms),
		/// then back to 1 over the remaining 700 ms.
		/// </summary>
		protected void StartPulse(VisualElement element)
		{
			var name = "loop";
			_isPulseAnimationRunning = true;
			// Aborting any running "loop" first keeps two pulses from fighting over Scale.
			if (element.AnimationIsRunning(name)) {
				element.AbortAnimation(name);
			}
			var storyboard = new Animation();
			var startScale = 1d;
			var endScale = 1.2;
			// Animate the out
			storyboard.Add (0, 0.3, new Animation (x => element.Scale = x, startScale, endScale, Easing.SpringIn));
			// Animate the in
			storyboard.Add (0.3, 1.0, new Animation (x => element.Scale = x, endScale, startScale, Easing.CubicOut));

			// The repeat callback reads _isPulseAnimationRunning, so the loop keeps going until
			// StopPulse clears it.
			element.Animate(name, storyboard, 16, 1000, null, (f,a) =>
				{
					foreach (var anim in storyboard)
					{
						// Before each repeat, a private flag on each child animation is looked up
						// by reflection under either of two names and reset to false; if neither
						// field exists, nothing is reset.
						var field = anim.GetType().GetTypeInfo().GetDeclaredField("_finishedTriggered") ?? anim.GetType().GetTypeInfo().GetDeclaredField("finishedTriggered");
						if (field != null)
						{
							field.SetValue(anim, false);
						}
					}
				}, () => _isPulseAnimationRunning);
		}

		/// <summary>
		/// Aborts nothing; clearing the flag makes the repeat callback return false, so the pulse
		/// stops once its current cycle ends.
		/// </summary>
		protected void StopPulse(VisualElement element)
		{
			_isPulseAnimationRunning = false;
		}

		protected override void OnSizeAllocated (double newWidth, double newHeight)
		{
			base.OnSizeAllocated (newWidth, newHeight);
			if (_currentWidth != newWidth || _currentHeight != newHeight) {
				_currentWidth = newWidth;
				_currentHeight = newHeight;
				// Uses the page's Width and Height: on iOS the spacer shows on tablets or in
				// portrait, e.g. 375x667 shows it and 667x375 hides it.
				spacer.IsVisible = (Device.OS == TargetPlatform.iOS && (Device.Idiom == TargetIdiom.Tablet || Width < Height));
			}
			// Queued on every size allocation; RefreshAd itself skips the rebuild when the width
			// is unchanged.
			App.UIDispatcher.Dispatch (RefreshAd);
		}

		void HandleHamburgerClicked (object sender, EventArgs e)
		{
			if (!App.ServiceLocator.State.IsMenuDisabled) {
				RootPage.Current.IsPresented = true;
			}
		}


		public void HandleChatTapped(object sender, EventArgs e)
		{
			if (txtEntryAndroid != null)
			{
				txtEntryAndroid.Unfocus ();
			}
		}

		public async void HandleUserPhotoClicked(object sender, EventArgs e)
		{
			// A tap arriving while a push is in progress is ignored, and finally clears the guard
			// even if navigation throws.
			if (_executingViewUser)
				return;
			
			_executingViewUser = true;

			try
			{
				if (_viewModel.Chat != null)
				{
					await Navigation.PushAsync(new UserPage(_viewModel.Chat.UserId));
				}
			}
			finally
			{
				_executingViewUser = false;
			}
		}

		async void ExecuteLike()
		{
			if (_executingLike)
				return;
			
			_executingLike = true;

			try
			{
				var element = btnLike;

				double originalOpacity = element.Opacity;

				// The fade is not awaited, so it runs alongside the scale-up; TryLike fires once
				// the button reaches 1.5x after 100 ms.
				element.FadeTo(0.2, 200, Easing.CubicIn);
				await element.ScaleTo(1.5, 100, Easing.SinInOut);
				_viewModel.TryLike();
				element.FadeTo(originalOpacity, 150, Easing.CubicIn);
				await element.ScaleTo(1.0, 200, Easing.SinOut);
			}
			finally
			{
				_executingLike = false;
			}
		}

		public void HandleLikeClicked(object sender, EventArgs e)
		{
			// The first like asks for confirmation, and IsFirstLike is cleared inside the
			// confirmation callback before the like runs.
			if (App.ServiceLocator.Configuration.IsFirstLike)
			{
				App.UIDispatcher.DisplayQuestion(string.Format(AppResources.DoYouLike, App.ServiceLocator.State.CurrentChat.UserName), string.Format(AppResources.ConfirmLike, App.ServiceLocator.State.CurrentChat.UserName), AppResources.Yes, AppResources.No, () =>
					{
						App.ServiceLocator.Configuration.IsFirstLike = false;
						ExecuteLike();
					});
			}
			else
			{
				ExecuteLike();
			}
		}

		public void HandleEndChatClicked(object sender, EventArgs e)
		{
			App.UIDispatcher.DisplayQuestion(string.Format(AppResources.TitleEndChat, App.ServiceLocator.State.CurrentChat.UserName), string.Format(AppResources.MessageEndChat, App.ServiceLocator.State.CurrentChat.UserName), AppResources.Yes, AppResources.No, () =>
				{
					_viewModel.NextChat();
				});
		}

		protected override void OnAppearing ()
		{
			ChatPage.IsActive = false;
			base.OnAppearing ();
			RefreshCountdownAnimation ();
			MyProfile.IsActive = false;
			Settings.IsActive = false;

			if (panelWait.IsVisible)
				panelWait.OnAppearing(this);
			if (panelMissingPhoto.IsVisible)
				panelMissingPhoto.OnAppearing(this);
			if (panelExpired.IsVisible)
				panelExpired.OnAppearing(this);
			panelChat.OnAppearing();
			// Subscribing inside the same lock as OnDisappearing's unsubscribe keeps the handler
			// pairs balanced across repeated appear/disappear cycles.
			lock (this)
			{
				_viewModel.OnAppearing ();
				_viewModel.ChatStateChanged += HandleChatStateChanged;
				_viewModel.MessageEntryClearRequest += HandleMessageEntryClearRequest;

				// On iOS the ad is refreshed here directly; other platforms rely on the dispatched
				// refresh in OnSizeAllocated.
				if (Device.OS == TargetPlatform.iOS)
				{
					RefreshAd();
				}
			}
			panelChat.Tapped += HandleChatTapped;
		}

		protected override void OnDisappearing ()
		{
			ChatPage.IsActive = false;
			base.OnDisappearing ();
			if (panelWait.IsVisible)
				panelWait.OnDisappearing();
			if (panelMissingPhoto.IsVisible)
				panelMissingPhoto.OnDisappearing();
			if (panelExpired.IsVisible)
				panelExpired.OnDisappearing();
			panelChat.OnDisappearing();
			lock (this)
			{
				_viewModel.OnDisappearing ();
				_viewModel.ChatStateChanged -= HandleChatStateChanged;
				_viewModel.MessageEntryClearRequest -= HandleMessageEntryClearRequest;
			}
			panelChat.Tapped -= HandleChatTapped;
		}

		protected override bool OnBackButtonPressed ()
		{
			// Returning false lets the platform handle the back button as usual.
			return false;
		}

		protected void HandleMessageCompleted (object sender, EventArgs args)
		{
			_viewModel.SendMessageCommand.Execute (null);
		}

		private void HandleMessageEntryClearRequest (object sender, EventArgs e)
		{
			// On Android the custom entry is cleared directly; elsewhere clearing the bound
			// Message empties the entry.
			if (Device.OS == TargetPlatform.Android && txtEntryAndroid != null)
			{
				txtEntryAndroid.ClearText ();
			}
			else
			{
				_viewModel.Message = string.Empty;
			}
		}

		private void HandleChatStateChanged(object sender, EventArgs e)
		{
			// IsActive is updated on every event, but panels are rebuilt only when the state
			// differs from the last one seen.
			ChatPage.IsActive = (_viewModel.ChatState != ChatState.Off);
			if (Object.Equals(_currentChatState, _viewModel.ChatState))
				return;
			_currentChatState = _viewModel.ChatState;
			// Panel changes go through the UI dispatcher because this event is not assumed to
			// arrive on the UI thread.
			App.UIDispatcher.Dispatch(UpdatePanels);
		}

		/// <summary>
		/// Exactly one panel ends up visible per state, except Off and Disableduser, which
		/// hide all four; a state matched by no branch leaves the panels as they were.
		/// </summary>
		private void UpdatePanels()
		{
			UnfocusMessageEntry ();
			if (_viewModel.ChatState == ChatState.Chat)
			{
				HidePanel(panelWait);
				HidePanel(panelExpired);
				HidePanel(panelMissingPhoto);
				ShowPanel(panelChat);
			}
			if (_viewModel.ChatState == ChatState.Off || _viewModel.ChatState == ChatState.Disableduser)
			{
				HidePanel(panelWait);
				HidePanel(panelExpired);
				HidePanel(panelMissingPhoto);
				HidePanel(panelChat);
			}

			// The blocked-account alert follows the panel hiding, so it appears over an empty
			// screen.
			if (_viewModel.ChatState == ChatState.Disableduser)
			{
				App.UIDispatcher.DisplayAlert(AppResources.AccountBlockedTitle, string.Format(AppResources.AccountBlockedMessage, App.ServiceLocator.Configuration.SupportUrl), AppResources.Ok);
			}
			if (_viewModel.ChatState == ChatState.Wait)
			{
				HidePanel(panelChat);
				HidePanel(panelExpired);
				HidePanel(panelMissingPhoto);
				ShowPanel(panelWait);
			}
			if (_viewModel.ChatState == ChatState.MissingPhoto || _viewModel.ChatState == ChatState.NotApprovedPhoto)
			{
				HidePanel(panelChat);
				HidePanel(panelExpired);
				HidePanel(panelWait);
				ShowPanel(panelMissingPhoto);
			}
			if (_viewModel.ChatState == ChatState.ExpiredApp)
			{
				HidePanel(panelChat);
				HidePanel(panelMissingPhoto);
				HidePanel(panelWait);
				ShowPanel(panelExpired);
			}
			// The ad is refreshed last because ShouldDisplayBanner depends on the new
			// _currentChatState.
			RefreshAd ();
		}

		/// <summary>
		/// Overlay panels also get their disappear hook; panelChat is only hidden, since it matches
		/// none of the checks.
		/// </summary>
		private void HidePanel(VisualElement element)
		{
			element.IsVisible = false;
			if(element == panelWait)
				panelWait.OnDisappearing();
			if(element == panelMissingPhoto)
				panelMissingPhoto.OnDisappearing();
			if(element == panelExpired)
				panelExpired.OnDisappearing();
		}

		private void ShowPanel(VisualElement element)
		{
			element.IsVisible = true;
			if(element == panelWait)
				panelWait.OnAppearing(this);
			if(element == panelMissingPhoto)
				panelMissingPhoto.OnAppearing(this);
			if(element == panelExpired)
				panelExpired.OnAppearing(this);
		}

		private void UnfocusMessageEntry ()
		{
			if (txtEntryAndroid != null)
			{
				txtEntryAndroid.Unfocus ();
			}
			if (txtEntryIOS != null)
			{
				txtEntryIOS.Unfocus ();
			}
		}

		/// <summary>
		/// A banner shows only in Chat or Wait with more than one match: 2 matches gives true, 1
		/// gives false.
		/// </summary>
		private bool ShouldDisplayBanner()
		{
			if (_currentChatState == ChatState.Chat && App.ServiceLocator.State.NumOfMatches > 1)
				return true;
			if (_currentChatState == ChatState.Wait && App.ServiceLocator.State.NumOfMatches > 1)
				return true;
			return false;
		}

		private void RefreshAd()
		{
			// Resetting _lastPageSize to zero makes the next allowed call rebuild the ad
			// regardless of width.
			if (!App.ServiceLocator.Configuration.EnableAds || !ShouldDisplayBanner())
			{
				adContainer.Content = null;
				_lastPageSize = Size.Zero;
				_ad = null;
				return;
			}
			var currentPageSize = new Size(Width, Height);
			// An unchanged positive width skips the rebuild, so height-only changes such as
			// keyboard resizing keep the current ad.
			if (currentPageSize.Width > 0 && Object.Equals(currentPageSize.Width, _lastPageSize.Width))
			{
				return;
			}
			adContainer.Content = null;

			// Widths under 10 return without recording the size, so a later real width still
			// triggers a build.
			if (!ShouldDisplayBanner() || currentPageSize.Width < 10)
			{
				return;
			}

			if (Device.OS == TargetPlatform.iOS)
			{
				ForceLayout();
			}

			// Only iOS and Android get a unit id; any other platform gets null and no ad is
			// created.
			var unitId = Device.OnPlatform<String> (
				App.ServiceLocator.Configuration.AdMobUnitId_iOS,
				App.ServiceLocator.Configuration.AdMobUnitId_Android,
				null);
			if (!String.IsNullOrEmpty(unitId))
			{
				_ad = new Ad () {
					AdUnitId = unitId,
					PageSize = new Size(Width, Height),
				};
			}
			// The size is recorded even when no unit id exists, so the same width will not retry.
			_lastPageSize = currentPageSize;
			if (!String.IsNullOrEmpty(unitId))
			{
				adContainer.Content = _ad;
			}

			// Task.Delay continues on a background thread, so the interstitial is marshalled back
			// to the main thread after 1.5 s; it is scheduled on every rebuild, with or without a
			// banner.
			Task.Delay(1500).ContinueWith(t => Device.BeginInvokeOnMainThread(App.ServiceLocator.AdInterstitial.Show));
		}
		#endregion
	}
}
