using System;
using Xamarin.Forms;

namespace Seldania
{
    public partial class MyProfilePage : BaseContentPage
    {
        private MyProfileViewModel _viewModel;

        public MyProfilePage()
        {
            InitializeComponent();

            _viewModel = new MyProfileViewModel();
            Extensions.AddActivityIndicator(this, _viewModel, App.PrimaryColor);
            Extensions.AddNavigationBarOnAndroid(this, false);
            BindingContext = _viewModel;
        }

        protected override bool OnBackButtonPressed()
        {
            return _viewModel.IsBusy;
        }

        protected void HandleGenderClicked(object sender, EventArgs args)
        {
            if (IsEntryFocused())
            {
                return;
            }

            var arr = new[] { AppResources.Man, AppResources.Woman };
            Popup.DisplayActionSheet(this, AppResources.Iam, arr, AppResources.Cancel, x =>
            {
                _viewModel.Gender = (Gender)Array.IndexOf(arr, x);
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

            ThreadHelper.BeginInvokeOnMainThread(() =>
            {
                if (date.Date == new DateTime(1900, 1, 1))
                {
                    date.Date = new DateTime(DateTime.Now.Year - 25, 1, 1);
                }
                try
                {
                    if (date.IsFocused)
                    {
                        date.Unfocus();
                    }
                    date.Focus();
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
            }, true);
        }

        protected void HandleEmailRowClicked(object sender, EventArgs args)
        {
            ThreadHelper.BeginInvokeOnMainThread(() =>
            {
                txtEmail.Focus();
            }, true);
        }

        protected void HandleNameRowClicked(object sender, EventArgs args)
        {
            ThreadHelper.BeginInvokeOnMainThread(() =>
            {
                txtName.Focus();
            }, true);
        }

        protected void HandleDescriptionRowClicked(object sender, EventArgs args)
        {
            ThreadHelper.BeginInvokeOnMainThread(() =>
            {
                txtDescription.Focus();
            }, true);
        }
    }
}
