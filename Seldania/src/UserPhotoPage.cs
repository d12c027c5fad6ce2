/*
 * Builds the photo page from its XAML layout and a view model made from the given user, which
 * supplies every binding.
 */
using Xamarin.Forms;

using Plugin.Settings;

namespace Seldania
{
    public partial class UserPhotoPage : BaseContentPage
    {
        UserPhotoViewModel _viewModel;
        public UserPhotoPage(User user)
        {
            InitializeComponent();
            _viewModel = new UserPhotoViewModel(user);
            this.AddNavigationBarOnAndroid(false);
            NavigationPage.SetBackButtonTitle(this, "");
            // Set after InitializeComponent has created the bound elements, so the XAML's bindings
            // resolve against this view model.
            BindingContext = _viewModel;

        }
    }
}
