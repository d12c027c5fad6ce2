/*
 * Backs the settings screen: search filters and position, logout and account deletion. LoadAsync
 * fetches the user, fills the fields and keeps it as the baseline; SaveAsync sends an update only
 * when position or filters differ from it. _loggingOut makes SaveAsync a no-op once logout or
 * deletion has begun.
 */
namespace Seldania
{
    using System;
    using System.Threading.Tasks;

    using Xamarin.Forms;

    public class SettingsViewModel : MyUserViewModel
    {
        /// <summary>
        /// Set by logout and deletion and never cleared on this instance, so no settings are saved
        /// after either starts.
        /// </summary>
        bool _loggingOut;
        JsonMyUser _lastLoadedUser;

        public SettingsViewModel(INavigation navigation)
            : base(navigation)
        {
            RefreshLocationCommand = new Command(async () =>
            {
                // Skipped when the distance filter is DISTANCE_NULL; a denied location permission
                // resets the filter to DISTANCE_NULL.
                if (FilterDistanceKm != FilterDistanceConverter.DISTANCE_NULL)
                {
                    var result = await RefreshPosition(true);
                    if (result == RefreshPositionResult.NoPermission)
                    {
                        FilterDistanceKm = FilterDistanceConverter.DISTANCE_NULL;
                    }
                }
            });

            DeleteMyUserCommand = new Command(() =>
            {
                App.UIDispatcher.DisplayQuestion(
                    AppResources.QuestionDeleteAccountTitle,
                    AppResources.QuestionDeleteAccountMessage,
                    AppResources.Yes,
                    AppResources.No,
                    async () =>
                    {                        
                        // Set before any awaits so a save running meanwhile already skips.
                        _loggingOut = true;
                        IsBusy = true;

                        try
                        {
                            // Logout runs only if deletion succeeded; any failure in either clears
                            // busy, logs and shows the generic error.
                            await App.ServiceLocator.Api.DeleteMyUser();
                            await App.ServiceLocator.Api.Logout();
                            IsBusy = false;
                        }
                        catch (Exception ex)
                        {
                            IsBusy = false;
                            App.ServiceLocator.Logger.LogException(ex, "SettingsViewModel.DeleteMyUserCommand");
                            App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorGenericMessage, AppResources.Ok);
                        }
                    });
            });

            LogoutCommand = new Command(() =>
            {
                App.UIDispatcher.DisplayQuestion(
                    null,
                    AppResources.MessageLogout,
                    AppResources.Yes,
                    AppResources.No,
                    async () =>
                    {
                        // Set before the page is popped, so any SaveAsync that runs afterwards
                        // does nothing.
                        _loggingOut = true;
                        await _navigation.PopAsync();
                        await App.ServiceLocator.Api.Logout();
                    });
            });

            this._loggingOut = false;
            this.IsBusy = true;
        }

        public Command LogoutCommand { get; private set; }

        public Command DeleteMyUserCommand { get; private set; }

        public Command RefreshLocationCommand { get; private set; }

        /// <summary>
        /// Returns true when either user is null. Compares position and the four filters only;
        /// culture and timezone are not compared.
        /// </summary>
        protected bool AreUsersEqual(JsonMyUser a, JsonMyUser b)
        {
            if (a != null && b != null)
            {
                if (!object.Equals(a.PositionLatitude, b.PositionLatitude))
                    return false;

                if (!object.Equals(a.PositionLongitude, b.PositionLongitude))
                    return false;

                if (!object.Equals(a.PositionName, b.PositionName))
                    return false;

                if (!object.Equals(a.FilterAgeMax, b.FilterAgeMax))
                    return false;

                if (!object.Equals(a.FilterAgeMin, b.FilterAgeMin))
                    return false;

                if (!object.Equals(a.FilterDistanceKm, b.FilterDistanceKm))
                    return false;

                if (!object.Equals(a.FilterGender, b.FilterGender))
                    return false;
            }

            return true;
        }

        void Load(JsonMyUser user)
        {
            this.PositionName = user.PositionName;
            this.PositionLatitude = user.PositionLatitude;
            this.PositionLongitude = user.PositionLongitude;
            this.FilterGender = user.FilterGender;
            this.FilterAgeMax = user.FilterAgeMax;
            this.FilterAgeMin = user.FilterAgeMin;
            this.FilterDistanceKm = user.FilterDistanceKm;

            // Enabled only after FilterDistanceKm has been assigned from the loaded user.
            this._refreshLocationOnDistanceChange = true;
            _lastLoadedUser = user;
        }

        public async Task LoadAsync()
        {
            Exception exception = null;
            JsonMyUser user = null;

            try
            {
                user = await App.ServiceLocator.Api.GetMyUser();
            }
            catch (Exception ex)
            {
                App.ServiceLocator.Logger.LogException(ex, "SettingsViewModel.LoadAsync");
                exception = ex;
            }

            // A thrown call and a null result are handled alike; busy stays set and the page
            // closes once the alert is dismissed.
            if (exception != null || user == null)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorLoadSettings, AppResources.Ok, () =>
                    _navigation.PopAsync());
            }
            else
            {
                // Busy is cleared before the fields are filled, and the baseline is set last
                // inside Load.
                IsBusy = false;
                Load(user);
            }
        }

        public Task SaveAsync()
        {
            if (_loggingOut || _lastLoadedUser == null)
                return Task.FromResult(0);

            var user = new JsonMyUser();
            user.PositionLatitude = this.PositionLatitude;
            user.PositionLongitude = this.PositionLongitude;
            user.PositionName = this.PositionName;
            user.FilterAgeMax = this.FilterAgeMax;
            user.FilterAgeMin = this.FilterAgeMin;
            // Without both coordinates the distance filter is forced to DISTANCE_NULL; for example
            // a null latitude sends DISTANCE_NULL whatever filter is shown.
            user.FilterDistanceKm = (this.PositionLatitude == null || this.PositionLongitude == null) ? FilterDistanceConverter.DISTANCE_NULL : this.FilterDistanceKm;
            user.FilterGender = this.FilterGender;
            user.Culture = GetCulture();
            user.Timezone = GetTimezone();

            if (!AreUsersEqual(user, _lastLoadedUser))
            {
                user.Id = App.ServiceLocator.State.User.Id;

                return App.ServiceLocator.Api.UpdateMyUser(user).ContinueWith(t =>
                {
                    // The error alert is skipped when no user is in the state any more.
                    if (t.Exception != null && App.ServiceLocator.State.User != null)
                    {
                        App.ServiceLocator.Logger.LogException(t.Exception, "SettingsViewModel.SaveAsync");
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorSaveSettings, AppResources.Ok);
                    }
                });
            }
            else
            {
                return Task.FromResult(0);
            }
        }
    }
}
