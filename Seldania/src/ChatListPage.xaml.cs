/*
 * Lists chats, stops the back button while the view model is busy, and opens a tapped chat through
 * the navigation service after clearing the list's selection.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatListPage : BaseContentPage
    {
        ChatListViewModel _viewModel;
        public ChatListPage ()
		{
            InitializeComponent();

            // Runs after InitializeComponent so the Title set by the page's markup is already
            // there to copy into the view model.
            _viewModel = new ChatListViewModel { Title = Title };
            BindingContext = _viewModel;
            this.AddActivityIndicator(_viewModel, App.PrimaryColor);
            this.AddNavigationBarOnAndroid(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the page stays put during work.
            return _viewModel.IsBusy;
        }

        protected async void HandleChatTapped(object sender, EventArgs e)
        {
            ChatSummary chatSummary = lstChats.SelectedItem as ChatSummary;
            lstChats.SelectedItem = null;
            Helper.TRACE("ChatListPage.Tapped", chatSummary);
            // A null here means no ChatSummary was selected, and the tap does nothing.
            if (chatSummary != null)
            {
                // A summary without a Chat passes a null id.
                await DependencyService.Get<INavigationService>().NavigateToChat(chatSummary.Chat?.Id);
            }
        }
    }
}
