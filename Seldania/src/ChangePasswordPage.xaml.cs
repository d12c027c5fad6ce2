/*
 * Hosts the password-change screen, giving its view model the page's navigation, a busy indicator
 * and an Android navigation bar.
 */
using Xamarin.Forms;

namespace Seldania
{
	public partial class ChangePasswordPage : ContentPage
	{
		private ChangePasswordViewModel _viewModel;

		public ChangePasswordPage()
		{
			InitializeComponent();
			_viewModel = new ChangePasswordViewModel(Navigation);
			// Copies the title set in XAML, so InitializeComponent must run first.
			_viewModel.Title = Title;
			this.AddActivityIndicator(_viewModel, App.PrimaryColor);
			this.AddNavigationBarOnAndroid(_viewModel);
			BindingContext = _viewModel;
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning IsBusy blocks the hardware back button while the view model is busy.
			return _viewModel.IsBusy;
		}
	}
}
