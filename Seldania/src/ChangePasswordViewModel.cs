/*
 * Drives the change-password form: three password fields, per-field error texts, and one command
 * that validates, calls the API and pops the page on success. The command lambda guards against
 * re-entry and catches anything that escapes, while ExecuteChangePassword does the actual work.
 * Error texts stay null until the first attempt switches on validation, and Validate re-raises
 * their change notifications so bound views refresh.
 */
namespace Seldania
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public class ChangePasswordViewModel : MyUserViewModel
    {
        /// <summary>
        /// Set while a change-password run is in progress, so repeated taps on the command return
        /// at once instead of starting parallel requests.
        /// </summary>
        volatile bool _executingChangePassword = false;
        string _confirmPassword;
        string _oldPassword;

        public ChangePasswordViewModel(INavigation navigation)
            : base(navigation)
        {
            ChangePasswordCommand = new Command(async () =>
            {
                if (_executingChangePassword)
                    return;
                // Set before the first await so a second invocation arriving meanwhile sees it;
                // the finally clears it even when the run throws.
                _executingChangePassword = true;

                try
                {
                    await ExecuteChangePassword();
                }
                catch (Exception ex)
                {
                    App.ServiceLocator.Logger.LogException(ex, "ChangePasswordViewModel.ChangePasswordViewModel");
                }
                finally
                {
                    _executingChangePassword = false;
                }
            });
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                if (!object.Equals(value, _confirmPassword))
                {
                    _confirmPassword = value;
                    NotifyPropertyChanged("ConfirmPassword");
                }
            }
        }

        public string ConfirmPasswordError
        {
            get
            {
                // Until the first attempt sets _validateOnChange, every error reads null, so an
                // untouched form shows no errors.
                if (!_validateOnChange)
                    return null;

                if (string.IsNullOrWhiteSpace(ConfirmPassword))
                    return AppResources.ErrorPasswordEmpty;

                // Compares against Password from the base class; for example "abc12345" versus
                // "abc1234" gives the not-matching error.
                if (!object.Equals(Password, ConfirmPassword))
                    return AppResources.ErrorPasswordNotMatching;

                return null;
            }
        }

        public string OldPassword
        {
            get { return _oldPassword; }
            set
            {
                if (!object.Equals(value, _oldPassword))
                {
                    _oldPassword = value;
                    NotifyPropertyChanged("OldPassword");
                }
            }
        }

        public string OldPasswordError
        {
            get
            {
                if (!_validateOnChange)
                    return null;

                if (string.IsNullOrWhiteSpace(OldPassword))
                    return AppResources.ErrorPasswordEmpty;

                return null;
            }
        }

        public override void Validate()
        {
            // The base refreshes its own error properties; the two added here must be announced
            // too, or bindings keep their stale values.
            base.Validate();
            NotifyPropertyChanged("OldPasswordError");
            NotifyPropertyChanged("ConfirmPasswordError");
        }

        public Command ChangePasswordCommand { get; private set; }

        protected async Task ExecuteChangePassword()
        {
            // Never reset afterwards, so after the first attempt the errors stay live while the
            // user edits.
            _validateOnChange = true;
            Validate();

            // Only the first error in the order old, new, confirm is shown; for example an empty
            // old password hides a mismatch below it.
            var error = this.OldPasswordError ?? this.PasswordError ?? this.ConfirmPasswordError;
            if (error != null)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, error, AppResources.Ok);
                return;
            }

            IsBusy = true;
            bool success = false;

            try
            {
                // The server answers with a configuration that replaces the local one before the
                // attempt counts as a success.
                var config = await App.ServiceLocator.Api.UpdateMyUserPassword(App.ServiceLocator.State.User.Id, OldPassword, Password);
                App.ServiceLocator.Configuration.Update(config);
                success = true;
            }
            catch (Exception ex)
            {
                App.ServiceLocator.Logger.LogException(ex, "ChangePasswordViewModel.ExecuteChangePassword");
            }
            finally
            {
                IsBusy = false;
            }

            // The page is left only on success; on failure the user stays on the form with their
            // input intact.
            if (!success)
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorChangePasswordMessage, AppResources.Ok);
            else
                await _navigation.PopAsync();
        }
    }
}
