/*
 * Drives the home screen by mapping shared app state (first run, current chat, user status, photo
 * status and app expiry) to a single HomeState and the header buttons. Handlers on State are
 * attached while the page is visible and detached when it disappears. Each relevant change reruns
 * Refresh, which first reconciles Chat with State.CurrentChat and then picks the state.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{
    public class HomeViewModel : ChatViewModel
    {

        /// <summary>
        /// Home has no back button. The premium command opens the subscribe screen for the current
        /// Chat.
        /// </summary>
        public HomeViewModel() : base(App.Navigation)
        {
            IsBackVisible = false;
            PremiumCommand = new Command(async () => await DependencyService.Get<INavigationService>().NavigateToSubscribe(Chat));
        }

        public override async Task OnAppearing()
        {
            await base.OnAppearing();

            // Removing each handler before adding it keeps exactly one subscription, even when
            // OnAppearing runs repeatedly without OnDisappearing.
            State.PropertyChanged -= HandleStatePropertyChanged;
            State.PropertyChanged += HandleStatePropertyChanged;
            State.UserStatusChanged -= HandleUserStatusChanged;
            State.UserStatusChanged += HandleUserStatusChanged;

            Refresh();
        }

        public override async Task OnDisappearing()
        {
            await base.OnDisappearing();

            State.PropertyChanged -= HandleStatePropertyChanged;
            State.UserStatusChanged -= HandleUserStatusChanged;
        }

        // A sync changes the user's status and photo status in place, without a new "User".
        void HandleUserStatusChanged(object sender, EventArgs args)
        {
            Refresh();
        }

        void HandleStatePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only these three property names trigger Refresh; any other State change is ignored.
            if (args.PropertyName == "IsFirstRun" || args.PropertyName == "CurrentChat" || args.PropertyName == "User")
            {
                Refresh();
            }
        }

        HomeState _homeState;
        public HomeState HomeState
        {
            get { return _homeState; }
            set { SetProperty(ref _homeState, value); }
        }

        // The header's menu, back and premium buttons.
        bool _isMenuVisible;
        public bool IsMenuVisible
        {
            get { return _isMenuVisible; }
            set { SetProperty(ref _isMenuVisible, value); }
        }

        bool _isBackVisible;
        public bool IsBackVisible
        {
            get { return _isBackVisible; }
            set { SetProperty(ref _isBackVisible, value); }
        }

        bool _isPremiumVisible;
        public bool IsPremiumVisible
        {
            get { return _isPremiumVisible; }
            set { SetProperty(ref _isPremiumVisible, value); }
        }

        public Command PremiumCommand { get; private set; }

        /// <summary>
        /// Order matters here. An ended chat is dropped first. Chat then follows State.CurrentChat
        /// when the two differ and the current chat has not ended. Afterwards Chat is either null
        /// or a chat that has not ended.
        /// </summary>
        private void Refresh()
        {
            if (Chat?.IsEnded ?? false)
            {
                Chat = null;
            }

            if (!object.Equals(State.CurrentChat, Chat))
            {
                if (State.CurrentChat != null && !State.CurrentChat.IsEnded)
                {
                    Chat = State.CurrentChat;
                }
                else
                {
                    Chat = null;
                }
            }

            // First run ends as soon as a user exists whose photo status is anything other than
            // Missing, so the tutorial is skipped for users who already have a photo.
            if (State.IsFirstRun && State.User != null && State.User.PhotoStatus != UserPhotoStatus.Missing)
            {
                State.IsFirstRun = false;
            }

            // Branches are checked top to bottom and the first match wins, so a Matching user with
            // a chat sees the chat even when the app is expired. If no branch matches, HomeState
            // keeps its previous value. An example is a non-null chat while the status is none of
            // Matching, MatchRequested, Idle or Disabled.
            if (State.IsFirstRun)
            {
                HomeState = HomeState.Tutorial;
            }
            else if (State.User == null)
            {
                HomeState = HomeState.Off;
            }
            else if (State.User.Status == UserStatus.Matching && Chat != null)
            {
                HomeState = HomeState.Chat;
            }
            else if (State.User.Status == UserStatus.Disabled)
            {
                HomeState = HomeState.Disableduser;
            }
            else if (Configuration.IsAppExpired)
            {
                HomeState = HomeState.ExpiredApp;
            }
            else if (Chat == null || State.User.Status == UserStatus.MatchRequested || State.User.Status == UserStatus.Idle)
            {
                if (State.User.PhotoStatus == UserPhotoStatus.Missing)
                {
                    HomeState = HomeState.MissingPhoto;
                }
                else if (State.User.PhotoStatus == UserPhotoStatus.NotApproved)
                {
                    HomeState = HomeState.NotApprovedPhoto;
                }
                else
                {
                    HomeState = HomeState.Wait;
                }
            }

            // The menu stays hidden while the tutorial runs or while a photo must still be added.
            IsMenuVisible = HomeState != HomeState.MissingPhoto && HomeState != HomeState.Tutorial;
        }
    }
}
