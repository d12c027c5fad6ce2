/*
 * Runs the registration form in Xamarin.Forms. The constructor fills the age pickers and creates a
 * RegisterViewModel, which becomes the binding context and also drives the activity indicator and
 * the Android navigation bar. The picker handlers open action sheets or native pickers and write
 * the choices into the view model. While a text entry has focus, those handlers do nothing. Back
 * navigation is blocked while the view model is busy, and the terms link uses a flag so it cannot
 * run twice at once.
 */
using System;

using Xamarin.Forms;

namespace Seldania
{
    public partial class RegisterPage : ContentPage
    {
		private RegisterViewModel _viewModel;
        private bool _executingOpenTerms;

        public RegisterPage()
        {
			InitializeComponent();

            InitAges();

			// The view model is created after InitializeComponent, so the page's Title has been
			// set by then and can be copied onto it.
			this._viewModel = new RegisterViewModel(Navigation);
            this._viewModel.Title = this.Title;
			this.AddActivityIndicator(this._viewModel, App.PrimaryColor);

			this.AddNavigationBarOnAndroid(this._viewModel);

            this.BindingContext = this._viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press and keeps the page open while busy; returning
            // false lets default navigation proceed.
            if (this._viewModel.IsBusy)
            {
                return true;
            }

            return false;
        }

        private void InitAges()
        {
            // Both pickers get the same inclusive range as strings, so item index i stands for age
            // MIN_AGE + i.
            for (int age = AgeConverter.MIN_AGE; age <= AgeConverter.MAX_AGE; age++)
            {
                this.pickerAgeMin.Items.Add(age.ToString());
                this.pickerAgeMax.Items.Add(age.ToString());
            }
        }

        #region Handle Gender control

        protected void HandleGenderClicked(object sender, EventArgs args)
        {
            // Taps are ignored while any text entry holds focus.
            if (this.IsEntryFocused())
            {
                return;
            }

            var genders = new[] { AppResources.Man, AppResources.Woman };

            App.UIDispatcher.DisplayActionSheet(AppResources.Iam, genders, AppResources.Cancel, (result) =>
            {
                // The chosen label's position in genders becomes the enum value, so Man gives 0
                // and Woman gives 1.
                this._viewModel.Gender = (Gender)Array.IndexOf(genders, result);
            }, null);
        }

        protected void HandleFilterGenderClicked(object sender, EventArgs args)
        {
            if (this.IsEntryFocused())
            {
                return;
            }

            var genders = new[] { AppResources.Men, AppResources.Women, AppResources.MenAndWomen };

            App.UIDispatcher.DisplayActionSheet(AppResources.InterestedIn, genders, AppResources.Cancel, (result) =>
            {
				// Positions map in array order: Men is 0, Women is 1 and MenAndWomen is 2, then
				// the position is cast to FilterGender.
				var index = Array.IndexOf(genders, result);
				this._viewModel.FilterGender = (FilterGender)index;
            }, null);
        }

        #endregion

        #region Handle Date control

        protected void HandleSelectDateClicked(object sender, EventArgs args)
        {
            if (this.IsEntryFocused())
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // A date of 1900-01-01 is treated as unset, and the picker is seeded to January 1
                // of the year 25 years before the current one.
                if (this.date.Date == (new DateTime(1900, 1, 1)))
                {
                    this.date.Date = new DateTime(DateTime.Now.Year - 25, 1, 1);
                }
                try
                {
                    // Unfocusing first lets Focus open the picker again when the control already
                    // holds focus.
                    if (this.date.IsFocused)
                    {
                        this.date.Unfocus();
                    }

                    this.date.Focus();
                }
                catch (Exception ex)
                {
                    // The logged context string is "RegisterPage.HandleSelectDateClicked".
                    App.ServiceLocator.Logger.LogException(ex, nameof(RegisterPage) + "." + nameof(this.HandleSelectDateClicked));
                }
            });
        }

        #endregion

		#region Filter distance

		protected void HandleFilterDistanceClicked(object sender, EventArgs args)
		{
            if (this.IsEntryFocused())
            {
                return;
            }

            bool isMetric = true;
            try
            {
                isMetric = App.ServiceLocator.Localize.IsMetric;
            }
            catch { }

			var converter = new FilterDistanceConverter();
			App.UIDispatcher.DisplayActionSheet(AppResources.Distance, converter.GetItems(), AppResources.Cancel, (result) =>
			{
                // ConvertBack turns the chosen label into kilometres as a nullable double. The
                // location warning shows only when a distance other than DISTANCE_NULL was chosen.
                this._viewModel.FilterDistanceKm = (double?)converter.ConvertBack(result, null, null, null);
                this._viewModel.IsLocationWarningVisible = (this._viewModel.FilterDistanceKm != null && this._viewModel.FilterDistanceKm != FilterDistanceConverter.DISTANCE_NULL);          
			}, null);
		}

        #endregion

        #region Age filter control

        protected void HandleFilterAgeMinClicked(object sender, EventArgs args)
		{
            if (this.IsEntryFocused())
            {
                return;
            }

            // Focusing the picker opens its selector; the call is queued on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.pickerAgeMin.Focus();
            });
		}

		protected void HandleFilterAgeMaxClicked(object sender, EventArgs args)
		{
            if (this.IsEntryFocused())
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                this.pickerAgeMax.Focus();
            });
		}

		#endregion

        #region Row clicked handlers

        /// <summary>
        /// Row taps focus the matching entry, and unlike the picker handlers they have no focus
        /// guard.
        /// </summary>
        protected void HandleEmailRowClicked(object sender, EventArgs args)
        {
			Device.BeginInvokeOnMainThread(() =>
			{
				this.txtEmail.Focus();
			});
		}

		protected void HandlePasswordRowClicked(object sender, EventArgs args)
		{
            Device.BeginInvokeOnMainThread(() =>
            {
                this.txtPassword.Focus();
            });
		}

		protected void HandleNameRowClicked(object sender, EventArgs args)
		{
            Device.BeginInvokeOnMainThread(() =>
            {
                this.txtName.Focus();
            });
		}

        #endregion


        /// <summary>
        /// True when any of the three text entries has focus.
        /// </summary>
        protected bool IsEntryFocused()
        {
            return this.txtName.IsFocused ||
                this.txtEmail.IsFocused ||
                this.txtPassword.IsFocused;
        }

        #region Handle notifications

        protected void HandleCompleted(object sender, EventArgs args)
        {
            // Completing an entry runs validation on the view model.
            this._viewModel.Validate();
        }

        #endregion

        #region Handle Link actions

        /// <summary>
		/// Opens the terms and privacy link.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="args">Argument.</param>
        protected void HandleTermsAndPrivacyClicked(object sender, EventArgs args)
        {
			// The flag rejects a second call while one is still running. It is reset in finally,
			// so a bad TermsUrl that makes the Uri constructor throw does not leave the link
			// disabled.
			if (this._executingOpenTerms)
			{
				return;
			}

			this._executingOpenTerms = true;

			try
			{
				Device.OpenUri(new Uri(App.ServiceLocator.Configuration.TermsUrl));
			}
			finally
			{
				this._executingOpenTerms = false;
			}
        }

        #endregion

    }
}
