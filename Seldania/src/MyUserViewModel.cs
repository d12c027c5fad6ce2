/*
 * Holds a user profile being edited (email, name, password, birth date, photo, description,
 * position) together with search filters, and exposes error texts for binding. Setters compare
 * with the backing field and raise change notifications, some also for dependent properties, so
 * FilterGender, IsPendingApproval and IsDistanceSet follow Gender, Photo and FilterDistanceKm.
 * Subclasses switch on _validateOnChange and call Validate to make every error text appear, and
 * call RefreshPosition to fill the position fields. The three Gps hooks let a subclass skip the
 * lookup or silence its dialogs, and changing FilterDistanceKm can itself start a refresh when
 * _refreshLocationOnDistanceChange is set.
 */
namespace Seldania
{
    using System;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using Plugin.Geolocator.Abstractions;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using Xamarin.Forms;

    public abstract class MyUserViewModel : BaseViewModel
    {
        /// <summary>
        /// When true, setting FilterDistanceKm to a real distance checks location permission and
        /// refreshes the position; when false, the setter only hides the location warning. It
        /// defaults to false.
        /// </summary>
        protected bool _refreshLocationOnDistanceChange;
        /// <summary>
        /// Gates every error getter and Validate: while false they return null or do nothing, so no
        /// error shows before the first validation attempt.
        /// </summary>
        protected bool _validateOnChange;

        private string _email;

        private string _name;

        private Gender _gender;

        private DateTime _birthDate;

        private string _password;

        private string _photo;

        private string _description;

        private string _positionName;

        private FilterGender? _filterGender;

        private int? _filterAgeMin;

        private int? _filterAgeMax;

        private double? _filterDistanceKm;

        private bool _isSearchEnabled;

        private bool _isLocationWarningVisible;

        public MyUserViewModel(INavigation navigation)
            : base(navigation)
        {
        }

        public string Email
        {
            get
            {
                return _email;
            }

            set
            {
                if (!Object.Equals(value, this._email))
                {
                    this._email = value;
                    NotifyPropertyChanged("Email");
                }
            }
        }

        public string EmailError
        {
            get
            {
                if (!_validateOnChange)
                    return null;

                if (string.IsNullOrWhiteSpace(Email) || !Regex.Match(Email, @"^([\w\.\-]+)(\+([\w\.\-]+))?@([\w\-]+)((\.(\w){2,})+)$").Success)
                    return AppResources.ErrorEmailNotValid;

                return null;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (!Object.Equals(value, this._name))
                {
                    this._name = value;

                    // Truncation happens after the equality check, so the stored name can be
                    // shorter than the assigned value; the notification comes after truncation, so
                    // bindings read the shortened text.
                    if (_name != null && _name.Length > Globals.MAX_LENGTH_NAME)
                        _name = _name.Substring(0, Globals.MAX_LENGTH_NAME);

                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string NameError
        {
            get
            {
                if (!_validateOnChange)
                    return null;

                // A null name counts as untouched and gets no error; Validate turns null into an
                // empty string, which then fails the blank check below.
                if (Name == null)
                    return null;

                if (string.IsNullOrWhiteSpace(Name))
                    return AppResources.ErrorNameEmpty;

                // Only letters (any script, per char.IsLetter) and plain spaces pass: "Anna Maria"
                // is accepted, while "Jean-Luc" or "Anna2" gets ErrorNameNotValid.
                foreach (var chr in Name)
                {
                    if (!char.IsLetter(chr) && chr != ' ')
                        return AppResources.ErrorNameNotValid;
                }

                return null;
            }
        }

        public Gender Gender
        {
            get
            {
                return _gender;
            }

            set
            {
                if (!Object.Equals(value, this._gender))
                {
                    this._gender = value;
                    // Choosing a gender points the search filter at the other one: Male gives
                    // Female, any other value gives Male. This runs only when the gender actually
                    // changes, so code that sets the first gender may also need to set
                    // FilterGender itself.
                    this.FilterGender = (this._gender == Gender.Male) ? Seldania.FilterGender.Female : Seldania.FilterGender.Male;
                    NotifyPropertyChanged("Gender");
                }
            }
        }

        public DateTime BirthDate
        {
            get
            {
                return _birthDate;
            }

            set
            {
                // No equality check here: every assignment notifies, even with the same date.
                _birthDate = value;
                NotifyPropertyChanged("BirthDate");
            }
        }

        public string BirthDateError
        {
            get
            {
                if (!_validateOnChange)
                    return null;

                // This fixed early date is the placeholder RegisterViewModel starts with; it
                // counts as not yet entered and gets no error until Validate replaces it with
                // today.
                if (BirthDate == new DateTime(1900, 1, 1))
                    return null;

                // Age is measured against today's date, so the same stored birth date can pass one
                // day and fail the next; ages outside AgeConverter's MIN_AGE to MAX_AGE range are
                // rejected with separate messages.
                var age = Helper.GetAge(DateTime.Today, BirthDate);
                if (age > AgeConverter.MAX_AGE)
                    return AppResources.ErrorBirthDateInvalid;

                if (age < AgeConverter.MIN_AGE)
                    return AppResources.ErrorBirthDateTooYoung;

                return null;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                if (!Object.Equals(value, this._password))
                {
                    this._password = value;
                    NotifyPropertyChanged("Password");
                }
            }
        }

        public string PasswordError
        {
            get
            {
                if (!_validateOnChange)
                    return null;

                // Whitespace-only input counts as empty; otherwise the length is taken on the raw
                // text, spaces included, and the minimum is inserted into the message.
                if (string.IsNullOrWhiteSpace(Password))
                    return AppResources.ErrorPasswordEmpty;

                if (Password.Length < Globals.MIN_LENGTH_PASSWORD)
                    return String.Format(AppResources.ErrorPasswordTooShort, Globals.MIN_LENGTH_PASSWORD);

                return null;
            }
        }

        public string Photo
        {
            get
            {
                return _photo;
            }

            set
            {
                // The photo feeds IsPendingApproval, so both properties are notified; as with
                // BirthDate, there is no equality check.
                _photo = value;
                NotifyPropertyChanged("Photo");
                NotifyPropertyChanged("IsPendingApproval");
            }
        }

        /// <summary>
        /// Returns a culture name only for a specific culture such as "de-CH"; a neutral one such
        /// as "de" yields null.
        /// </summary>
        protected string GetCulture()
        {
            var cultureInfo = App.ServiceLocator.Localize.GetCurrentCultureInfo();
            if (!cultureInfo.IsNeutralCulture)
                return cultureInfo.Name;

            return null;
        }

        protected string GetTimezone()
        {
            return App.ServiceLocator.Localize.GetTimezone();
        }

        public bool IsPendingApproval
        {
            get
            {
                var hasPhoto = !string.IsNullOrWhiteSpace(Photo);
                
                // The status comes from the global App.ServiceLocator.State user, not from this
                // object, so a change there raises no notification here; only a Photo assignment
                // does.
                return hasPhoto && App.ServiceLocator.State.User.PhotoStatus == UserPhotoStatus.PendingApproval;
            }
        }

        /// <summary>
        /// Called by subclasses after they set _validateOnChange. Null text fields become empty
        /// strings and the placeholder birth date becomes today, because the error getters skip a
        /// null name and the placeholder date; after this they report them. The four notifications
        /// then make bound views re-read the error texts.
        /// </summary>
        public virtual void Validate()
        {
            if (!_validateOnChange)
                return;

            if (Email == null)
                Email = String.Empty;
            if (Name == null)
                Name = String.Empty;
            if (Password == null)
                Password = String.Empty;

            if (BirthDate == new DateTime(1900, 1, 1))
                BirthDate = DateTime.Today;

            NotifyPropertyChanged("EmailError");
            NotifyPropertyChanged("PasswordError");
            NotifyPropertyChanged("NameError");
            NotifyPropertyChanged("BirthDateError");
        }

        public string Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (!Object.Equals(value, this._description))
                {
                    this._description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string PositionName
        {
            get
            {
                return _positionName;
            }

            set
            {
                if (!Object.Equals(value, this._positionName))
                {
                    this._positionName = value;
                    NotifyPropertyChanged("PositionName");
                }
            }
        }

        /// <summary>
        /// Plain auto-properties with no change notification; RefreshPosition writes them, and
        /// IsLocationAvailable looks only at the latitude.
        /// </summary>
        public double? PositionLatitude { get; set; }

        public double? PositionLongitude { get; set; }

        public FilterGender? FilterGender
        {
            get
            {
                return _filterGender;
            }

            set
            {
                if (!Object.Equals(value, this._filterGender))
                {
                    this._filterGender = value;
                    NotifyPropertyChanged("FilterGender");
                }
            }
        }

        public int? FilterAgeMin
        {
            get
            {
                return _filterAgeMin;
            }

            set
            {
                if (!Object.Equals(value, this._filterAgeMin))
                {
                    this._filterAgeMin = value;
                    NotifyPropertyChanged("FilterAgeMin");
                }
            }
        }

        public int? FilterAgeMax
        {
            get
            {
                return _filterAgeMax;
            }

            set
            {
                if (!Object.Equals(value, this._filterAgeMax))
                {
                    this._filterAgeMax = value;
                    NotifyPropertyChanged("FilterAgeMax");
                }
            }
        }

        public double? FilterDistanceKm
        {
            get
            {
                return _filterDistanceKm;
            }

            set
            {
                if (!Object.Equals(value, this._filterDistanceKm))
                {
                    this._filterDistanceKm = value;
                    NotifyPropertyChanged("FilterDistanceKm");
                    NotifyPropertyChanged("IsDistanceSet");
                }

                // This block sits outside the equality check above, so assigning the same distance
                // again still re-checks permission and position.
                if (_refreshLocationOnDistanceChange && _filterDistanceKm != FilterDistanceConverter.DISTANCE_NULL)
                {
                    // The permission check and the position refresh start side by side, and each
                    // continuation runs on the synchronization context captured here. t.Result
                    // rethrows a failed check, which the catch turns into a hidden warning plus a
                    // log entry.
                    CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location).ContinueWith(t =>
                    {
                        try
                        {
                            var status = t.Result;
                            // Runs on the UI thread, as does the reset below.
                            this.IsLocationWarningVisible = (status != PermissionStatus.Granted);
                        }
                        catch(Exception e)
                        {
                            this.IsLocationWarningVisible = false;
                            App.ServiceLocator.Logger.LogException(e, "MyUserViewModel.FilterDistanceKm");
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());

                    // If no position was obtained, the filter falls back to DISTANCE_NULL. That
                    // assignment re-enters this setter, takes the else branch and hides the
                    // warning, so the chain stops there; RefreshPosition has already shown its own
                    // dialogs.
                    RefreshPosition(true).ContinueWith(t =>
                    {
                        if(!this.IsLocationAvailable)
                            this.FilterDistanceKm = FilterDistanceConverter.DISTANCE_NULL;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
                else
                {
                    // Reached for DISTANCE_NULL and whenever refreshing is off, as during
                    // RegisterViewModel's constructor.
                    this.IsLocationWarningVisible = false;
                }
            }
        }

        public bool IsSearchEnabled
        {
            get
            {
                return _isSearchEnabled;
            }

            set
            {
                if (!Object.Equals(value, this._isSearchEnabled))
                {
                    this._isSearchEnabled = value;
                    NotifyPropertyChanged("IsSearchEnabled");
                }
            }
        }

        protected bool IsLocationAvailable
        {
            get
            {
                // Only the latitude is checked; RefreshPosition always sets or restores latitude
                // and longitude together.
                return this.PositionLatitude.HasValue;
            }
        }

        public bool IsDistanceSet
        {
            get
            {
                // Both null and the DISTANCE_NULL marker mean that no distance limit applies.
                return FilterDistanceKm != null && FilterDistanceKm != FilterDistanceConverter.DISTANCE_NULL;
            }
        }

        public bool IsLocationWarningVisible
        {
            get
            {
                return _isLocationWarningVisible;
            }

            set
            {
                if (!Object.Equals(value, this._isLocationWarningVisible))
                {
                    _isLocationWarningVisible = value;
                    NotifyPropertyChanged("IsLocationWarningVisible");
                }
            }
        }

        /// <summary>
        /// Hooks read by RefreshPosition. The defaults always query the device, show the error
        /// dialog when a lookup fails and show the permission dialog when location is not granted.
        /// </summary>
        protected virtual bool GpsSkipIfAlreadyAvailable()
        {
            return false;
        }

        protected virtual bool GpsIgnoreErrors()
        {
            return false;
        }

        protected virtual bool GpsIgnoreNoPermission()
        {
            return false;
        }

        /// <summary>
        /// Outcome of RefreshPosition: NoPermission is returned before any busy state or lookup,
        /// and Error after a failed lookup with the earlier position put back.
        /// </summary>
        public enum RefreshPositionResult
        {
            Success,
            Error,
            NoPermission
        }

        /// <summary>
        /// Fills PositionLatitude, PositionLongitude and PositionName from the device. setIsBusy
        /// marks the view model busy only around the lookup, not around the permission check or the
        /// dialogs. The dialog calls are not awaited, so the result can arrive while a dialog is
        /// still open.
        /// </summary>
        protected async Task<RefreshPositionResult> RefreshPosition(bool setIsBusy = true)
        {
            // The position fields are saved first so that a failed lookup can put them back.
            var prevPositionLatitude = this.PositionLatitude;
            var prevPositionLongitude = this.PositionLongitude;
            var prevPositionName = this.PositionName;

            // With the skip hook on, an existing latitude returns Success at once, without even a
            // permission check.
            if (GpsSkipIfAlreadyAvailable() && this.IsLocationAvailable)
                return RefreshPositionResult.Success;

            var geo = DependencyService.Get<IGeoProvider>();
            Position position = null;
            var status = await Helper.GetPermissionStatus(Permission.Location);
            if (status != PermissionStatus.Granted)
            {
                if (!GpsIgnoreNoPermission())
                {
                    // On iOS the message offers a button that opens the location settings through
                    // IGeoProvider; elsewhere only an OK alert appears. In both cases the current
                    // distance filter is embedded, as formatted by FilterDistanceConverter.
                    if (Device.OS == TargetPlatform.iOS)
                    {
                        App.UIDispatcher.DisplayQuestion(
                            AppResources.ErrorLocationTitle,
                            String.Format(AppResources.ErrorLocationPermissionMessage, new FilterDistanceConverter().Convert(this.FilterDistanceKm, null, null, null)),
                            AppResources.OpenLocationSettings,
                            AppResources.Ok,
                            () => geo.OpenGpsSettings());
                    }
                    else
                    {
                        App.UIDispatcher.DisplayAlert(
                            AppResources.ErrorLocationTitle,
                            String.Format(AppResources.ErrorLocationPermissionMessage, new FilterDistanceConverter().Convert(this.FilterDistanceKm, null, null, null)),
                            AppResources.Ok);
                    }
                }

                return RefreshPositionResult.NoPermission;
            }

            if (setIsBusy)
                this.IsBusy = true;

            try
            {
                // An exception here, from the position or its name, leaves position null, which
                // leads to the error branch below instead of an exception for the caller.
                position = await Helper.GetPosition();
                // PositionName is assigned ahead of the coordinates, so the failure branch below
                // restores it along with them.
                PositionName = await Helper.GetPositionName(position);

                NotifyPropertyChanged("IsLocationAvailable");
            }
			catch (Exception e) 
			{
				App.ServiceLocator.Logger.LogException(e, "MyUserViewModel.RefreshPosition.2");
				position = null;
			}
            finally
            {
                if (setIsBusy)
                    IsBusy = false;
            }
                
            // Covers both an exception caught above and a lookup that returned null without
            // throwing.
            if (position == null)
            {
                if (!GpsIgnoreErrors())
                {
                    App.UIDispatcher.DisplayQuestion(
                        AppResources.ErrorLocationTitle,
                        String.Format(AppResources.ErrorGpsNotAvailableMessage, new FilterDistanceConverter().Convert(this.FilterDistanceKm, null, null, null)),
                        AppResources.OpenLocationSettings,
                        AppResources.Ok,
                        () => geo.OpenGpsSettings());
                }

                // Puts back the saved values, so on Error the fields hold what they held on entry.
                this.PositionLatitude = prevPositionLatitude;
                this.PositionLongitude = prevPositionLongitude;
                this.PositionName = prevPositionName;

                return RefreshPositionResult.Error;
            }

            // The coordinates change only on success and raise no notification of their own.
            this.PositionLatitude = position.Latitude;
            this.PositionLongitude = position.Longitude;
            return RefreshPositionResult.Success;
        }
    }

}
