/*
 * Settings screen that fills two age pickers, binds a SettingsViewModel, loads settings each time
 * it appears and saves them each time it disappears. Its handlers show popups and pickers and
 * write the user's choice back into view model properties. Back navigation is blocked while the
 * view model is busy.
 */
using System;
using Xamarin.Forms;

namespace Seldania {
	public partial class SettingsPage : BaseContentPage {
		SettingsViewModel _viewModel;

		public SettingsPage ()
		{
			InitializeComponent();

			// Runs before the view model exists and fills both pickers with every age from MIN_AGE
			// to MAX_AGE inclusive, so picker index n stands for age MIN_AGE + n.
			InitAges();

            _viewModel = new SettingsViewModel(Navigation);

			this.AddActivityIndicator(_viewModel, App.PrimaryColor);

			this.AddNavigationBarOnAndroid(false);

			BindingContext = _viewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			_viewModel.LoadAsync();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Saving here stores changes whenever the user leaves the page, including by the back
			// button.
			_viewModel.SaveAsync();
		}

        protected override bool OnBackButtonPressed()
        {
            // Returning true cancels the back press, so the page stays open while IsBusy is set.
            return _viewModel.IsBusy;
        }

		void InitAges() 
		{
			for (int i = AgeConverter.MIN_AGE; i <= AgeConverter.MAX_AGE; i++)
			{
				pickerAgeMin.Items.Add(i.ToString());
				pickerAgeMax.Items.Add(i.ToString());
			}
		}

		protected void HandlePrivacyClicked(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri(Configuration.PrivacyUrl));
		}

		protected void HandleTermsClicked(object sender, EventArgs e)
		{
            Device.OpenUri(new Uri(Configuration.TermsUrl));
        }

        protected void HandleIsEnableSearchToggled(object sender, ToggledEventArgs e)
        {
            // Only switching search off asks for confirmation: Yes keeps it off, while No sets it
            // back on.
            if (!(sender as Xamarin.Forms.Switch).IsToggled)
            {
                Popup.DisplayQuestion(this, AppResources.WarningSearchDisabledTitle, AppResources.WarningSearchDisabledMessage, AppResources.Yes, AppResources.No, () =>
                {
                    _viewModel.IsSearchEnabled = false;

                }, () =>
                {
                    _viewModel.IsSearchEnabled = true;
                });
            }
        }

        protected void HandleFilterGenderClicked(object sender, EventArgs args)
        {
            var items = new string[] { AppResources.Men, AppResources.Women, AppResources.MenAndWomen };

            Popup.DisplayActionSheet(this, AppResources.InterestedIn, items, AppResources.Cancel, (x) =>
            {
                // The item's position becomes the enum value, so the order Men, Women, MenAndWomen
                // must match the order of FilterGender.
                var index = Array.IndexOf(items, x);
                _viewModel.FilterGender = (FilterGender)index;
            });
        }

		protected void HandleCompleted(object sender, EventArgs args)
		{
		}

        protected void HandleFilterAgeMinClicked(object sender, EventArgs args)
        {
            ThreadHelper.BeginInvokeOnMainThread(() =>
            {
                // Focusing the picker opens its list, so tapping the row acts as tapping the
                // picker.
                pickerAgeMin.Focus();
            }, true);
        }

        protected void HandleFilterAgeMaxClicked(object sender, EventArgs args)
        {
            ThreadHelper.BeginInvokeOnMainThread(() =>
            {
                pickerAgeMax.Focus();
            }, true);
        }

        protected void HandleFilterDistanceClicked(object sender, EventArgs args)
        {
            try
            {
                _ = Localize.IsMetric;
            }
            catch
            {
            }

            var converter = new FilterDistanceConverter();

            Popup.DisplayActionSheet(this, AppResources.Distance, converter.GetItems(), AppResources.Cancel, (x) =>
            {
                // The converter turns the chosen label back into kilometres.
                _viewModel.FilterDistanceKm = (double?)converter.ConvertBack(x, null, null, null);
            });
        }
	}
}
