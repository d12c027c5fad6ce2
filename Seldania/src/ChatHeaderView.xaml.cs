/*
 * Drives the chat screen's header bar whose layout is declared in markup. It tracks the bound
 * ChatViewModel through PropertyChanged and restarts or stops the countdown pulse whenever
 * IsFinalCountdown changes. The subscription is attached on binding change and on appearing, and
 * removed on disappearing. Taps on the menu, back, like, photo and end-chat controls either
 * navigate or call into the view model. On iOS the top spacer is shown or hidden from the page's
 * shape.
 */
namespace Seldania
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Windows.Input;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatHeaderView : BaseContentView
    {
        /// <summary>
        /// Kept so the PropertyChanged handler is later removed from the same instance it was added
        /// to.
        /// </summary>
        private ChatViewModel _viewModel;
        /// <summary>
        /// Last size handled on iOS, so a repeated allocation of the same size is skipped.
        /// </summary>
        private double _currentWidth;
        private double _currentHeight;

        public ChatHeaderView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            RegisterViewModelEvents();
        }
		
		private void RegisterViewModelEvents()
		{
			// Detaching first means repeated calls, such as a binding change followed by
			// OnAppearing, never leave the handler attached twice.
			this.UnregisterViewModelEvents();
			_viewModel = this.BindingContext as ChatViewModel;
			if (_viewModel != null)
			{
				_viewModel.PropertyChanged += HandleViewModelPropertyChanged;
			}
		}

		private void UnregisterViewModelEvents()
		{
			if (_viewModel != null)
			{
				_viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
			}
		}

		public override void OnAppearing(Xamarin.Forms.Page page, Boolean animated)
		{
			base.OnAppearing(page, animated);
			this.RegisterViewModelEvents();
			// IsFinalCountdown may have changed while the view was detached, so the pulse is
			// brought up to date here.
			this.RefreshCountdownAnimation();
		}
		
		public override void OnDisappearing(Boolean animated)
		{
			base.OnDisappearing(animated);
			this.UnregisterViewModelEvents();
		}

		protected override void OnSizeAllocated(double newWidth, double newHeight)
		{
			base.OnSizeAllocated(newWidth, newHeight);
            // On other platforms the spacer is always hidden, and the cached size is never used.
            if (Device.RuntimePlatform != Device.iOS)
            {
                this.spacer.IsVisible = false;
                return;
            }
            // The cached size is left unchanged here, so a later call with a valid size is still
            // processed.
            if (this.Page == null || newWidth <= 0 || newHeight <= 0) 
            {
                return;
            }
            if (_currentWidth == newWidth && _currentHeight == newHeight)
            {
                return;
            }
            _currentWidth = newWidth;
            _currentHeight = newHeight;
            // Orientation comes from the page, not this view. For example, a phone page of 375x667
            // is portrait and shows the spacer, while 667x375 hides it; tablets always show it.
            bool isPortrait = this.Page.Width < this.Page.Height;
            this.spacer.IsVisible = (Device.Idiom == TargetIdiom.Tablet || isPortrait);
        }

		private void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(this._viewModel.IsFinalCountdown))
			{
				this.RefreshCountdownAnimation();
			}
		}

		protected void HandleHamburgerClicked(object sender, EventArgs args)
		{
			// nameof yields the string "Unfocus", which is the message name sent.
			MessagingCenter.Send<object>(this, nameof(this.Unfocus));

            (this.Page as MenuContainerPage)?.ShowMenu();
		}

		protected async void HandleBackClicked(object sender, EventArgs args)
		{
			MessagingCenter.Send<object>(this, nameof(this.Unfocus));
            
            await ThreadHelper.RunAtomic("ChatHeaderView.Back", async () => 
			{
   				await App.Navigation.PopAsync();
            });
		}		

		public async void HandleLikeClicked(object sender, EventArgs args)
		{
			Helper.TRACE(nameof(this.HandleLikeClicked), sender.GetHashCode());

			// IsFirstLike is cleared only when the user answers Yes, so after a No the question is
			// asked again on the next tap.
			if (this.State.IsFirstLike)
			{
                if (await Popup.DisplayQuestionAsync(this, 
										string.Format(AppResources.DoYouLike, this._viewModel.Chat?.UserName),
										string.Format(AppResources.ConfirmLike, this._viewModel.Chat?.UserName),
										AppResources.Yes, AppResources.No, false))
                {
                    this.State.IsFirstLike = false;
					await this.ExecuteLike();
                }
			}
			else
			{
				await this.ExecuteLike();
			}
		}

		private async Task ExecuteLike()
		{
			// A tap that arrives while the lock is held is dropped.
			if (!ThreadHelper.TryAcquireLock("ChatHeaderView.Like"))
			{
				return;
			}

			try
			{
				var element = this.btnLike;
				var originalOpacity = element.Opacity;
				// The fade is not awaited, so it runs alongside the scale. TryLike fires once the
				// 100 ms grow to 1.5x ends.
				element.FadeTo(0.2, 200, Easing.CubicIn);
				await element.ScaleTo(1.5, 100, Easing.SinInOut);
				this._viewModel.TryLike();
				element.FadeTo(originalOpacity, 150, Easing.CubicIn);
				await element.ScaleTo(1, 200, Easing.SinOut);
			}
			finally
			{
				// The release sits in finally, so an exception from TryLike cannot leave later
				// likes blocked.
				ThreadHelper.ReleaseLock("ChatHeaderView.Like");
			}
		}

		public async void HandleUserPhotoClicked(object sender, EventArgs e)
		{
			if (this._viewModel.Chat != null)
			{
				await App.Navigation.PushAsync(new UserPage(this._viewModel.Chat.UserId), true);
			}
		}

		public async void HandleEndChatClicked(object sender, EventArgs e)
		{
            await ThreadHelper.RunAtomic("ChatHeaderView.Next", async () => 
			{
				// With no Chat, neither the dialog nor NextChat runs.
				var confirmation = this._viewModel.Chat != null;
				if (confirmation)
				{
					confirmation = await Popup.DisplayQuestionAsync(this,
											string.Format(AppResources.TitleEndChat, this._viewModel.Chat.UserName),
											string.Format(AppResources.MessageEndChat, this._viewModel.Chat.UserName),
											AppResources.Yes, AppResources.No, false);
				}
				if (confirmation)
				{
					this._viewModel.NextChat();
				}
			});
		}

		private void RefreshCountdownAnimation()
		{
            if (this._viewModel != null && this._viewModel.IsFinalCountdown)
            {
				// Pulses the countdown to 1.2x with a 1000 ms period.
				Animations.StartPulse(this._countdown, 1.2, 1000);
            }
			else
			{
				Animations.StopPulse(this._countdown);
			}
		}
    }
}
