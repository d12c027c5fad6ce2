using Plugin.Share;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactListPage : BaseContentPage
    {
        ContactSummary _selectedContactSummary;
        public ContactListPage ()
		{
			InitializeComponent ();

            ContactListViewModel viewModel = new ContactListViewModel { Title = Title };
            BindingContext = viewModel;
            if (Device.RuntimePlatform == Device.Android)
                NavigationPage.SetHasNavigationBar(this, false);
            else
                NavigationPage.SetTitleIcon(this, "Assets/AppIcon64.png");
        }

        protected override bool OnBackButtonPressed()
        {
            return ((ContactListViewModel)BindingContext).IsBusy;
        }

        protected async void HandleRelationActionTapped(object sender, EventArgs e)
        {
            // This gets called when the user either tap on the "Like" "Dislike" Button in the ContactList
            Helper.TRACE("ContactListPage.Tapped", new object[] { (sender as Image).Source });

            // First get the ContactSummary and the RelationTo from the ContactListPage
            StackLayout sl = (sender as Image)?.Parent as StackLayout;
            if (sl == null)
                return;
            _selectedContactSummary = (ContactSummary)(this.Content.FindByName<StackLayout>("slContactSummary").BindingContext);
            if (_selectedContactSummary == null || _selectedContactSummary.Contact == null)
                return;
            RelationType selectedRelationAction = (RelationType)sl.BindingContext;

            // If this is the first time the user tap on "Like" open the explanation screen and let the user decide
            // If the user has already read the Help/How it works screen, directly store it and let the app know, that it is a positiv relation action
            if (selectedRelationAction == RelationType.Follow && await Helper.ShowDialogIfUserNotRead(StandardDialog.LIKED_CONTACT_ALREADY_READ))
            {
                await RelationTo(RelationType.Follow);
            }
            // If this is the first time the user tap on "Dislike" open the explanation screen and let the user decide
            // If the user has already read the Help/How it works screen, directly store it and let the app know, that it is a negative relation action
            else if (selectedRelationAction == RelationType.Dislike && await Helper.ShowDialogIfUserNotRead(StandardDialog.DISLIKED_CONTACT_ALREADY_READ))
            {
                await RelationTo(RelationType.Dislike);
            }
        }

        protected async Task RelationTo(RelationType selectedRelationAction)
        {
            // The RelationTo Method gets called every time the user taps the like or dislike Button.

            // To make sure nobody spams with this code, we only allow one request to the ContactVM at the same time
            // Make sure this method only gets executed, once at the same time
            ContactListViewModel clvm = (ContactListViewModel)BindingContext;
            if (clvm.IsBusy || !await clvm.HandleIdentityCheckRequired())
                return;
            await clvm.ExecuteRelationDataCommand(_selectedContactSummary.Contact.Id, selectedRelationAction);
        }

        protected async void HandleChatTapped(object sender, EventArgs e)
        {
            // This gets called when the user either tap on the "Chat" Button in the ContactList
            Helper.TRACE("ContactListPage.Tapped", new object[] { (sender as Image).Source });

            // First get the ContactSummary and the RelationTo from the ContactListPage
            StackLayout sl = (sender as Image)?.Parent as StackLayout;
            if (sl == null)
                return;
            _selectedContactSummary = (ContactSummary)(this.Content.FindByName<StackLayout>("slContactSummary").BindingContext);
            if (_selectedContactSummary == null || _selectedContactSummary.Contact == null)
                return;
            await DependencyService.Get<INavigationService>().NavigateToChat(_selectedContactSummary?.Contact.Id);
        }
    }
}
