/*
 * Shows one of seven state panels on the home screen, chosen from the view model's HomeState, and
 * switches panels whenever that property changes. OnAppearing starts the chat panel and the
 * header, subscribes to the view model's PropertyChanged, and does an unanimated refresh.
 * OnDisappearing undoes this and hides every panel. RefreshHomeState maps the state to a panel,
 * hides the rest, shows that one, and records in State.IsHomePageReady whether the wait or chat
 * panel is up.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : KeyboardResizingAwareMenuPage
    {
        HomeViewModel _viewModel;
        /// <summary>
        /// Last state applied to the panels, compared with the view model's state to detect a
        /// change; null until the first refresh.
        /// </summary>
        HomeState? _homeState;

        /// <summary>
        /// Builds a new array on each access; the panel set HidePanelsExcept walks.
        /// </summary>
        VisualElement[] _homeStatePanels =>
            new VisualElement[] { statePanelOff, statePanelWait, statePanelTutorial, statePanelChat, statePanelExpired, statePanelDisabledUser, statePanelMissingPhoto };

        public HomePage()
        {
            InitializeComponent();
            // The side menu's content, opening its pages on the main screen's stack.
            SlideMenu = new SlideOverKit.SlideMenuView { Content = new SideMenu(App.Navigation).Content };
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = _viewModel = new HomeViewModel();
            statePanelChat.ViewModel = _viewModel;
        }

        protected override void OnAppearing()
        {
            // Started before the view model, as on ChatPage, so the chat panel gets the chat's messages.
            statePanelChat.OnAppearing();
            base.OnAppearing();

            // Removing before adding keeps exactly one subscription when OnAppearing runs again
            // without an OnDisappearing in between.
            _viewModel.PropertyChanged -= HandleViewModelPropertyChanged;
            _viewModel.PropertyChanged += HandleViewModelPropertyChanged;

            _header.OnAppearing(this, false);
            RefreshHomeState();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            statePanelChat.OnDisappearing();

            _viewModel.PropertyChanged -= HandleViewModelPropertyChanged;

            _header.OnDisappearing(false);
            // Hiding every panel means the next refresh finds its panel invisible, so ShowPanel
            // calls that panel's OnAppearing again.
            HidePanelsExcept(null, false);
        }

        void RefreshHomeState(bool animated = false)
        {
            var isHomeStateDifferent = !Equals(_homeState, _viewModel.HomeState);
            _homeState = _viewModel.HomeState;

            var panel = GetPanelToShow(_homeState);
            // Unfocus is skipped only when the state is unchanged and the chat panel stays up,
            // e.g. a repeated Chat refresh keeps the chat entry focused.
            if (isHomeStateDifferent || !Equals(panel, statePanelChat))
            {
                MessagingCenter.Send((object) this, "Unfocus");
            }

            // Hiding runs before showing, so the outgoing panel's OnDisappearing comes before the
            // new panel's OnAppearing.
            HidePanelsExcept(panel, animated);
            ShowPanel(panel, animated);

            State.IsHomePageReady = panel == statePanelWait || panel == statePanelChat;
        }

        VisualElement GetPanelToShow(HomeState? homeState)
        {
            VisualElement panel = null;
            if (homeState != null)
            {
                switch (homeState.Value)
                {
                    case HomeState.Tutorial:
                        panel = statePanelTutorial;
                        break;
                    case HomeState.Wait:
                        panel = statePanelWait;
                        break;
                    case HomeState.MissingPhoto:
                    // Both photo states share one panel.
                    case HomeState.NotApprovedPhoto:
                        panel = statePanelMissingPhoto;
                        break;
                    case HomeState.Chat:
                        panel = statePanelChat;
                        break;
                    case HomeState.ExpiredApp:
                        panel = statePanelExpired;
                        break;
                    case HomeState.Disableduser:
                        panel = statePanelDisabledUser;
                        break;
                }
            }
            // A null state, or one with no case above, falls back to the off panel.
            if (panel == null)
                panel = statePanelOff;
            return panel;
        }

        void HidePanelsExcept(VisualElement element, bool animated)
        {
            foreach (var panel in _homeStatePanels)
            {
                // Only visible panels are hidden, so OnDisappearing is not repeated for panels
                // already hidden.
                if (!Equals(panel, element) && panel.IsVisible)
                {
                    var baseView = panel as BaseContentView;
                    if (baseView != null)
                        baseView.OnDisappearing(animated);
                    panel.IsVisible = false;
                }
            }
        }

        void ShowPanel(VisualElement element, bool animated)
        {
            if (element == null)
                return;

            // OnAppearing runs only on the hidden-to-visible transition, so showing the current
            // panel again does nothing.
            if (!element.IsVisible)
            {
                element.IsVisible = true;
                var baseView = element as BaseContentView;
                if (baseView != null)
                    baseView.OnAppearing(this, animated);
            }
        }

        void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(_viewModel.HomeState))
            {
                // PropertyChanged may arrive off the UI thread, so the refresh is queued on the
                // main thread and animated, unlike the one in OnAppearing.
                ThreadHelper.BeginInvokeOnMainThread(() => RefreshHomeState(true));
            }
        }
    }
}
