/*
 * Builds the app shell from a popover side menu as master and a navigation stack as detail. The
 * menu is handed CustomPushAsync as a callback, so its picks land on the detail stack. The chat
 * page is pushed once, on first appearance.
 */
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.Geolocator;

namespace Seldania

{
	/// <summary>
	/// Root page.
	/// </summary>
	public class RootPage : MasterDetailPage
	{
		/// <summary>
		/// The current element
		/// </summary>
		public static RootPage Current;

        /// <summary>
        /// Gets the master navigation.
        /// </summary>
        /// <value>The master navigation.</value>
        public INavigation MasterNavigation { get { return _body.Navigation; } }

        /// <summary>
        /// Determines whether this instance has appeared.
        /// </summary>
        private bool _appeared;

        /// <summary>
        /// The start page.
        /// </summary>
        private Page _pageChat;

        /// <summary>
        /// The body.
        /// </summary>
        private NavigationPage _body;

		/// <summary>
		/// Initializes a new instance of the <see cref="RootPage" />.
		/// </summary>
		public RootPage()
		{
			// A static handle to the most recently constructed instance; building another RootPage
			// replaces it.
			Current = this;
            Title = " ";
            IsPresented = false;
			MasterBehavior = MasterBehavior.Popover;
			_appeared = false;

            // The blank ContentPage is the stack's root, so going back from the chat page returns
            // to an empty page.
            _body = new NavigationPage(new ContentPage());
			_body.BarTextColor = Color.White;
			_pageChat = new ChatPage ();

			var navigationService = new NavigationService(Navigation , CustomPushAsync);
			DependencyService.RegisterSingleton<INavigationService>(navigationService);
			Master = new SideMenu(navigationService);
			Detail = _body;
		}

		/// <summary>
		/// Raises the <see cref="Xamarin.Forms.VisualElement.OnAppearing" /> event.
		/// </summary>
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			// The flag keeps the chat page from being pushed again each time the page reappears.
			if (!_appeared) {
				_appeared = true;
				_body.PushAsync(_pageChat, false);
			}
		}
        
		/// <summary>
		/// Brings the chat page forward: the menu closes and the pages pushed above it are popped.
		/// </summary>
		public async void ShowChat()
		{
			IsPresented = false;
			while (_body.CurrentPage != _pageChat && _body.Navigation.NavigationStack.Contains(_pageChat))
			{
				await _body.PopAsync(false);
			}
		}

		/// <summary>
        /// Custom the push async.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="animated">Used to animate page transition.</param>
		private void CustomPushAsync(Page page, bool animated)
		{
			_body.PushAsync(page, animated);
			// Clearing IsPresented hides the popover menu after a picked page is pushed.
			IsPresented = false;
		}
	}
}
