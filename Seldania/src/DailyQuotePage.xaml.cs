/*
 * Code-behind for the quote page: it binds a view model built from an optional quote id, pops the
 * page on close or share taps, shares only after popping, and blocks back while the view model is
 * busy.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DailyQuotePage : BaseContentPage
	{
		DailyQuoteViewModel _viewModel;

        public DailyQuotePage() : this(null)
        {
        }

		public DailyQuotePage(int? quoteId = null)
		{
			InitializeComponent();

			_viewModel = new DailyQuoteViewModel(quoteId);
            this.AddActivityIndicator(_viewModel, App.PrimaryColor);
            this.AddNavigationBarOnAndroid(false);
			BindingContext = _viewModel;
		}

		async void HandleCloseTapped(object sender, EventArgs e)
		{
			await ThreadHelper.RunAtomic("DailyQuotePage.Close", () => App.Navigation.PopAsync());
		}

		async void HandleShareTapped(object sender, EventArgs e)
		{
			// A tap while another runs does nothing, and the share starts once the page is off the
			// stack.
			await ThreadHelper.RunAtomic("DailyQuotePage.Share", async () => {
				await App.Navigation.PopAsync();
				await _viewModel.ShareQuote();
			});
		}

	    protected override bool OnBackButtonPressed()
	    {
	        // Returning true consumes the back press, so back does nothing while IsBusy is true.
	        return _viewModel.IsBusy;
	    }
	}
}
