/*
 * A Xamarin.Forms page for editing the user's profile, backed by a view model built from the
 * page's Navigation. That view model drives the activity indicator and the Android navigation bar,
 * and it is also the binding context. Appearing loads the profile and disappearing saves it. A
 * static flag is set while the page is shown. Gender and date taps do nothing while the name or
 * email entry has focus.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
    public partial class MyProfile : ContentPage
    {
        private MyProfileViewModel _viewModel;
        /// <summary>
        /// Shared by all instances; true from OnAppearing until after SaveAsync is started in
        /// OnDisappearing.
        /// </summary>
        public static volatile bool IsActive = false;

        public MyProfile()
        {
            InitializeComponent();

            _viewModel = new MyProfileViewModel(Navigation);
            Extensions.AddActivityIndicator(this, _viewModel, App.PrimaryColor);
            Extensions.AddNavigationBarOnAndroid(this, _viewModel);
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            IsActive = true;
            base.OnAppearing();
            _viewModel.LoadAsync(true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.SaveAsync();
            IsActive = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so back navigation is blocked while the view
            // model is busy.
            return _viewModel.IsBusy;
        }

        protected void HandleGenderClicked(object sender, EventArgs args)
        {
            if (IsEntryFocused())
            {
                return;
            }

            var genders = new[] { AppResources.Man, AppResources.Woman };
            App.UIDispatcher.DisplayActionSheet(AppResources.Iam, genders, AppResources.Cancel, x =>
            {
                // The chosen label's array position becomes the Gender value: Man gives 0, Woman
                // gives 1, and Cancel or any other label gives -1.
                _viewModel.Gender = (Gender)Array.IndexOf(genders, x);
            });
        }

        protected bool IsEntryFocused()
        {
            return txtName.IsFocused || txtEmail.IsFocused;
        }

        protected void HandleCompleted(object sender, EventArgs args)
        {
            _viewModel.Validate();
        }

        protected void HandleSelectDateClicked(object sender, EventArgs args)
        {
            if (IsEntryFocused())
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // A date of January 1, 1900 is treated as unset and replaced with January 1 of the
                // year 25 years before the current one.
                if (date.Date == new DateTime(1900, 1, 1))
                {
                    date.Date = new DateTime(DateTime.Now.Year - 25, 1, 1);
                }
                try
                {
                    // Unfocusing first lets Focus reopen the picker when it already has focus; any
                    // exception is logged rather than rethrown.
                    if (date.IsFocused)
                    {
                        date.Unfocus();
                    }
                    date.Focus();
                }
                catch (Exception e)
                {
                    App.ServiceLocator.Logger.LogException(e);
                }
            });
        }

        protected void HandleEmailRowClicked(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                txtEmail.Focus();
            });
        }

        protected void HandleNameRowClicked(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                txtName.Focus();
            });
        }

        protected void HandleDescriptionRowClicked(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                txtDescription.Focus();
            });
        }
    }
}
