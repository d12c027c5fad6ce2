/*
 * Runs sign-up: a command validates the form, obtains a position, builds a JsonMyUser request,
 * then creates and verifies the account through the API. A first failed location attempt stops the
 * flow and is counted. On the next attempt the Gps hooks silence the dialogs, and the request goes
 * out with whatever position is held; the distance filter becomes DISTANCE_NULL when coordinates
 * are missing.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{
    public class RegisterViewModel : MyUserViewModel
    {
        /// <summary>
        /// Drops taps while a registration is running; the finally block resets it, so an exception
        /// does not lock the command.
        /// </summary>
        private volatile bool _executingRegister;

        /// <summary>
        /// Counts failed location attempts; it only ever goes from 0 to 1, since the increment
        /// below needs it to be 0.
        /// </summary>
        private int _gpsErrorCount;

        public RegisterViewModel(INavigation navigation) : base(navigation)
        {
            RegisterCommand = new Command(async () =>
            {
                if (_executingRegister)
                    return;

                _executingRegister = true;
                try
                {
                    await ExecuteRegisterCommand();
                }
                catch (Exception e)
                {
                    App.ServiceLocator.Logger.LogException(e, "RegisterViewModel.RegisterCommand");
                }
                finally
                {
                    _executingRegister = false;
                }
            });

            // Defaults for a new user. FilterGender is also set explicitly, because the Gender
            // setter updates it only when the value changes.
            this.Gender = Gender.Male;
            this.FilterGender = Seldania.FilterGender.Female;
            this.BirthDate = new DateTime(1900, 1, 1);
            this.FilterAgeMin = 20;
            this.FilterAgeMax = 30;
            // With _refreshLocationOnDistanceChange false, this assignment hides the location
            // warning, so the warning must be switched on after it, not before.
            this.FilterDistanceKm = 50;
            this.IsLocationWarningVisible = true;
        }

        public Command RegisterCommand { get; private set; }

        protected override bool GpsSkipIfAlreadyAvailable()
        {
            // Once a position is held, later taps do not query the device again.
            return true;
        }

        protected override bool GpsIgnoreErrors()
        {
            return this._gpsErrorCount > 0;
        }

        protected override bool GpsIgnoreNoPermission()
        {
            return this._gpsErrorCount > 0;
        }

        protected async Task ExecuteRegisterCommand()
        {
            _validateOnChange = true;
            Validate();

            // The errors are checked in this order, and only the first one found is shown.
            var validationError = NameError ?? BirthDateError ?? EmailError ?? PasswordError;
            if (validationError != null)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, validationError, AppResources.Ok);
                return;
            }

            var refreshResult = await RefreshPosition();
            // Trace: on the first tap without permission, the permission dialog appears, the count
            // becomes 1 and the flow stops. On the second tap NoPermission comes back silently and
            // registration continues without a position.
            if (refreshResult != RefreshPositionResult.Success && _gpsErrorCount == 0)
            {
                _gpsErrorCount++;
                return;
            }

            this.IsBusy = true;

            string userId = null;
            try
            {
                // Validate has replaced a null Email or Name with an empty string, and the checks
                // above rejected blank ones, so Trim runs on real text here.
                var request = new JsonMyUser
                {
                    Email = this.Email.Trim(),
                    BirthDate = this.BirthDate,
                    Name = this.Name.Trim(),
                    Gender = this.Gender,
                    Description = String.IsNullOrWhiteSpace(this.Description) ? null : this.Description.Trim(),
                    PositionLatitude = this.PositionLatitude,
                    PositionLongitude = this.PositionLongitude,
                    PositionName = this.PositionName,
                    FilterAgeMax = this.FilterAgeMax,
                    FilterAgeMin = this.FilterAgeMin,
                    FilterDistanceKm = (this.PositionLatitude == null || this.PositionLongitude == null) ? FilterDistanceConverter.DISTANCE_NULL : this.FilterDistanceKm,
                    FilterGender = this.FilterGender,
                    Culture = this.GetCulture(),
                    Timezone = this.GetTimezone(),
                    Password = this.Password,
                };

                // The returned id is used at once to verify the new account; the configuration
                // from that call replaces the app's current one, and the untrimmed email is stored
                // as the last valid one.
                userId = await App.ServiceLocator.Api.CreateMyUser(request);

                var configuration = await App.ServiceLocator.Api.VerifyMyUser(userId);
                App.ServiceLocator.Configuration.Update(configuration);
                
                App.ServiceLocator.State.LastValidEmail = this.Email;
            }
            catch (ApiException aex)
            {
                // A 409 Conflict means the email is already taken: it gets its own message and is
                // not logged. Any other API error is logged and reported with the generic text.
                if (aex.HttpStatusCode == System.Net.HttpStatusCode.Conflict)
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, String.Format(AppResources.ErrorEmailAlreadyRegistered, Email), AppResources.Ok);
                }
                else
                {
                    App.ServiceLocator.Logger.LogException(aex, "RegisterViewModel.ExecuteRegisterCommand");
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorRegisterGeneric, AppResources.Ok);
                }

                IsBusy = false;
            }
            catch (Exception e)
            {
                App.ServiceLocator.Logger.LogException(e, "RegisterViewModel.ExecuteRegisterCommand");
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorRegisterGeneric, AppResources.Ok);
                IsBusy = false;
            }
        }
    }
}
