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

            ChatListViewModel viewModel = new ChatListViewModel { Title = Title };
            BindingContext = _viewModel = viewModel;
            this.AddActivityIndicator(_viewModel, App.PrimaryColor);
            this.AddNavigationBarOnAndroid(false);
        }

        protected override bool OnBackButtonPressed()
        {
            return _viewModel.IsBusy;
        }

        protected async void HandleChatTapped(object sender, EventArgs e)
        {
            ChatSummary cs = lstChats.SelectedItem as ChatSummary;
            lstChats.SelectedItem = null;
            Helper.TRACE("ChatListPage.Tapped", new object[] { cs });
            if (cs != null)
            {
                await DependencyService.Get<INavigationService>().NavigateToChat(cs?.Chat?.Id);
            }
        }
    }
}
