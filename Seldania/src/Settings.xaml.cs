/*
 * Settings screen that binds a SettingsViewModel, loads it each time the page appears and saves it
 * when the page goes away, with a static IsActive flag raised between those two events. Both age
 * pickers are filled from the converter's age range. Gender and distance choices come from action
 * sheets, and the picked text is mapped back to view-model values. Turning search off asks for
 * confirmation, and answering No sets search back on.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
	public partial class Settings : ContentPage
	{
		private SettingsViewModel _viewModel;
		/// <summary>
		/// Static and volatile, so code outside this instance can tell whether a settings page is
		/// between OnAppearing and OnDisappearing.
		/// </summary>
		public static volatile bool IsActive = false;

		public Settings()
		{
			InitializeComponent();
			InitAges();

			_viewModel = new SettingsViewModel(Navigation);
			_viewModel.Title = Title;

			this.AddActivityIndicator(_viewModel, App.PrimaryColor);
			this.AddNavigationBarOnAndroid(_viewModel);

			BindingContext = _viewModel;
		}

		protected override void OnAppearing()
		{
			IsActive = true;

			base.OnAppearing();
			_viewModel.LoadAsync();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// SaveAsync is not awaited, so IsActive is cleared while the save may still be
			// running.
			_viewModel.SaveAsync();

			IsActive = false;
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the back press as handled, so back navigation is blocked while
			// the view model is busy.
			return _viewModel.IsBusy;
		}

        private void InitAges()
		{
			// Both bounds are inclusive and both pickers get the same list, so item index i stands
			// for age MIN_AGE + i in either picker.
			for (int age = AgeConverter.MIN_AGE; age <= AgeConverter.MAX_AGE; age++)
			{
                pickerAgeMin.Items.Add(age.ToString());
                pickerAgeMax.Items.Add(age.ToString());
			}
		}

		protected void HandlePrivacyClicked(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri(App.ServiceLocator.Configuration.PrivacyUrl));
		}

		protected void HandleTermsClicked(object sender, EventArgs e)
		{
            Device.OpenUri(new Uri(App.ServiceLocator.Configuration.TermsUrl));
		}

		protected void HandleIsEnableSearchToggled(object sender, ToggledEventArgs e)
		{
			Switch switcher = sender as Switch;
			if (!switcher.IsToggled)
			{
				App.UIDispatcher.DisplayQuestion(AppResources.WarningSearchDisabledTitle, AppResources.WarningSearchDisabledMessage, AppResources.Yes, AppResources.No,
				    delegate
				    {
				        _viewModel.IsSearchEnabled = false;
				    },
				    delegate
				    {
				        _viewModel.IsSearchEnabled = true;
				    }, false);
            }
        }

		protected void HandleFilterGenderClicked(object sender, EventArgs args)
		{
			var items = new [] { AppResources.Men, AppResources.Women, AppResources.MenAndWomen };
            App.UIDispatcher.DisplayActionSheet(AppResources.InterestedIn, items, AppResources.Cancel, delegate(string x)
		    {
                // The picked text's position becomes the enum value: Women is index 1, so
                // FilterGender 1.
                var index = Array.IndexOf(items, x);
                _viewModel.FilterGender = (FilterGender)index;
		    }, null, null);
		}

		protected void HandleCompleted(object sender, EventArgs args)
		{
		}

		protected void HandleFilterAgeMinClicked(object sender, EventArgs args)
		{
            // Focus is queued on the main thread rather than called inline; focusing a picker
            // opens its selector.
            Device.BeginInvokeOnMainThread(delegate 
            {
                pickerAgeMin.Focus();
            });
		}

		protected void HandleFilterAgeMaxClicked(object sender, EventArgs args)
		{
            Device.BeginInvokeOnMainThread(delegate
            {
                pickerAgeMax.Focus();
            });
        }

        protected void HandleFilterDistanceClicked(object sender, EventArgs args)
		{
            bool isMetric = true;
			try
			{
                isMetric = App.ServiceLocator.Localize.IsMetric;
			}
			catch
			{
			}

			var converter = new FilterDistanceConverter();
            App.UIDispatcher.DisplayActionSheet(AppResources.Distance, converter.GetItems(), AppResources.Cancel, delegate(string x)
		    {
                // ConvertBack turns the chosen label into kilometres as a nullable double.
                _viewModel.FilterDistanceKm = (double?)converter.ConvertBack(x, null, null, null);
            }, null, null);
		}
	}
}
