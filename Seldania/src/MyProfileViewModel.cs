/*
 * Backs the profile screen: it loads the current user from the API, shows it through the base user
 * properties, and on SaveAsync sends only the fields that changed. LoadAsync fills the fields and
 * keeps the loaded user as the baseline; SaveAsync builds a new user from the fields and compares
 * it to that baseline with AreUsersEqual. Photo changes go through an action sheet to camera or
 * gallery upload, then reload the profile to show the server's new photo. Fields that currently
 * fail validation are left out both when building the update and when comparing.
 */
namespace Seldania
{
    using System;
    using System.Threading.Tasks;

    using Plugin.Media;
    using Plugin.Media.Abstractions;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;

    using Xamarin.Forms;

    public class MyProfileViewModel : MyUserViewModel
    {
        /// <summary>
        /// Baseline for change detection in SaveAsync and the marker LoadAsync checks to skip a
        /// repeat load; null means nothing has been loaded yet, and SaveAsync then does nothing.
        /// </summary>
        JsonMyUser _lastLoadedUser;

        public MyProfileViewModel(INavigation navigation)
            : base(navigation)
        {
            // Unlike the change-password form, errors show from the start here.
            _validateOnChange = true;

            ChangeUserPhotoCommand = new Command(ExecuteChangeUserPhotoCommand);

            ChangePasswordCommand = new Command(() =>
            {
                this._navigation.PushAsync(new ChangePasswordPage());
            });

            RefreshLocationCommand = new Command(() =>
            {
                RefreshPosition(true);
            });

            // Stays true until LoadAsync succeeds; on a failed load it is not cleared, since the
            // page is popped after the alert.
            IsBusy = true;
        }

        public Command ChangeUserPhotoCommand { get; private set; }

        public Command ChangePasswordCommand { get; private set; }

        public Command RefreshLocationCommand { get; private set; }

        public async Task LoadAsync(bool skipIfAlreadyLoaded = false)
        {
            // With skipIfAlreadyLoaded, a page that has loaded once is not refetched; photo
            // uploads call without it to force a reload.
            if (skipIfAlreadyLoaded && _lastLoadedUser != null)
                return;

            Exception exception = null; 
            JsonMyUser myUser = null;

            try
            {
                myUser = await App.ServiceLocator.Api.GetMyUser();
            }
            catch (Exception ex)
            {
                App.ServiceLocator.Logger.LogException(ex, "MyProfileViewModel.LoadAsync");
                exception = ex;
            }

            // A thrown call and a null result are handled alike: alert the user, then close the
            // page once the alert is dismissed.
            if (exception != null || myUser == null)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorLoadMyProfile, AppResources.Ok, () => _navigation.PopAsync());
                return;
            }

            // name
            if (myUser.PositionLatitude.HasValue && myUser.PositionLongitude.HasValue)
            {
                // The position name is looked up again from the coordinates; if the lookup yields
                // nothing, the name sent by the server is kept.
                var positionName = await Helper.GetPositionName(myUser.PositionLatitude.Value, myUser.PositionLongitude.Value);
                if (!string.IsNullOrEmpty(positionName))
                {
                    myUser.PositionName = positionName;
                }
            }
            
            Load(myUser);
            IsBusy = false;
        }

        /// <summary>
        /// GPS errors are reported only when a distance filter other than DISTANCE_NULL is set;
        /// with no filter or DISTANCE_NULL they are ignored.
        /// </summary>
        protected override bool GpsIgnoreErrors()
        {
            var filterDistance = FilterDistanceKm;
            if (filterDistance != null)
            {
                return filterDistance == FilterDistanceConverter.DISTANCE_NULL;
            }
            return true;
        }

        /// <summary>
        /// Always asks for a fresh position rather than reusing one already known.
        /// </summary>
        protected override bool GpsSkipIfAlreadyAvailable()
        {
            return false;
        }
        
        /// <summary>
        /// The loaded user must have Gender and BirthDate set, since .Value is read from both.
        /// </summary>
        void Load(JsonMyUser user)
        {
            this.PositionName = user.PositionName;
            this.PositionLatitude = user.PositionLatitude;
            this.PositionLongitude = user.PositionLongitude;
            this.Photo = user.Photo;
            this.Email = user.Email;
            // Raised explicitly after Email is assigned so the email error binding is re-evaluated
            // against the loaded value.
            NotifyPropertyChanged("EmailError");
            this.Name = user.Name;
            this.Description = user.Description;
            this.Gender = user.Gender.Value;
            this.BirthDate = user.BirthDate.Value;
            this.FilterDistanceKm = user.FilterDistanceKm;
            // Assigned last, after all fields are set, so the baseline matches what the form now
            // shows.
            this._lastLoadedUser = user;
        }

        /// <summary>
        /// Returns true when either user is null. Fields that currently fail validation are not
        /// compared, so an invalid edit does not count as a change. Email is compared only when
        /// current.Email is non-null, because SaveAsync nulls an unchanged email. Null and empty
        /// strings count as equal for email, name and description.
        /// </summary>
        protected bool AreUsersEqual(JsonMyUser current, JsonMyUser original)
        {
            if (current != null && original != null)
            {
                if (current.Email != null && this.EmailError == null)
                {
                    if (!object.Equals(current.Email ?? string.Empty, original.Email ?? string.Empty))
                        return false;
                }

                if (this.NameError == null)
                {
                    if (!object.Equals(current.Name ?? string.Empty, original.Name ?? string.Empty))
                        return false;
                }

                if (!object.Equals(current.Description ?? string.Empty, original.Description ?? string.Empty))
                    return false;

                if (!object.Equals(current.Gender, original.Gender))
                    return false;

                if (this.BirthDateError == null && !object.Equals(current.BirthDate, original.BirthDate))
                    return false;

                if (!object.Equals(current.PositionLatitude, original.PositionLatitude))
                    return false;

                if (!object.Equals(current.PositionLongitude, original.PositionLongitude))
                    return false;

                if (!object.Equals(current.PositionName, original.PositionName))
                    return false;
            }

            return true;
        }

        public Task SaveAsync()
        {
            if (_lastLoadedUser == null)
                return Task.FromResult(0);

            // Builds a fresh user from the form rather than editing the baseline, so the
            // comparison below is between two separate objects.
            var user = new JsonMyUser();
            // Blank or invalid email and name stay null, so they are neither sent nor compared.
            if (this.EmailError == null && !string.IsNullOrWhiteSpace(this.Email))
                user.Email = Email.Trim();

            if (this.NameError == null && !string.IsNullOrWhiteSpace(this.Name))
                user.Name = this.Name.Trim();

            // A blank description is sent as an empty string, which clears it, unlike name and
            // email.
            user.Description = string.IsNullOrWhiteSpace(this.Description) ? string.Empty : this.Description.Trim();
            user.Gender = this.Gender;

            if (this.BirthDateError == null)
                user.BirthDate = this.BirthDate;

            user.PositionLatitude = PositionLatitude;
            user.PositionLongitude = PositionLongitude;
            user.PositionName = PositionName;

            user.Culture = GetCulture();
            // Culture and timezone are sent with every update but are not compared, so they alone
            // never trigger a save.
            user.Timezone = GetTimezone();

            if (object.Equals(user.Email, _lastLoadedUser.Email))
            {
                user.Email = null;
            }

            if (!AreUsersEqual(user, _lastLoadedUser))
            {
                user.Id = App.ServiceLocator.State.User.Id;

                // Failures are logged and shown in the continuation, so the returned task finishes
                // without rethrowing the API error.
                return App.ServiceLocator.Api.UpdateMyUser(user).ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        App.ServiceLocator.Logger.LogException(t.Exception, "MyProfileViewModel.SaveAsync");
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorSaveMyProfile, AppResources.Ok);
                    }
                });
            }
            else
            {
                return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Picking camera or gallery starts the matching upload; cancel or any other choice does
        /// nothing.
        /// </summary>
        protected void ExecuteChangeUserPhotoCommand()
        {
            App.UIDispatcher.DisplayActionSheet(AppResources.SelectPhoto, new[] { AppResources.Camera, AppResources.Gallery }, AppResources.Cancel,
                (x) =>
                {
                    if (x == AppResources.Camera)
                    {
                        UploadPhotoFromCamera();
                    }
                    else if (x == AppResources.Gallery)
                    {
                        UploadPhotoFromGallery();
                    }
                });
        }

        private async Task UploadPhotoFromCamera()
        {
            // A missing camera and a denied permission or unsupported capture lead to the same
            // not-available alert.
            if (!CrossMedia.Current.IsCameraAvailable)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorCameraNotAvailable, AppResources.Ok);
            }
            else
            {
                var cameraPermissionStatus = await Helper.GetPermissionStatus(Permission.Camera);
                if (cameraPermissionStatus != PermissionStatus.Granted || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorCameraNotAvailable, AppResources.Ok);
                }
                else
                {
                    // The current photo is kept so it can be restored if capture is cancelled or
                    // the upload fails.
                    var prevPhoto = Photo;

                    try
                    {
                        // Cleared while capturing so the old photo is not shown during the upload.
                        this.Photo = null;

                        var photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            Directory = "temp",
                            Name = "photo.jpg",
                            DefaultCamera = CameraDevice.Front
                        });

                        if (photo != null)
                        {
                            IsBusy = true;
                            await Helper.UploadFile(photo);
                            // Reloads without skipping so the photo the server now holds replaces
                            // the cleared one.
                            await LoadAsync();
                        }
                        else
                        {
                            this.Photo = prevPhoto;
                        }
                    }
                    catch (ApiException ex)
                    {
                        this.Photo = prevPhoto;
                        // The API's status code picks the message: NotAcceptable for the
                        // explicit-content message, PreconditionFailed for the no-face message,
                        // anything else for the generic upload error; these are not logged.
                        if (ex.HttpStatusCode == System.Net.HttpStatusCode.NotAcceptable)
                            App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorPhotoExplicit, AppResources.Ok);
                        else if (ex.HttpStatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                            App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorPhotoNoFace, AppResources.Ok);
                        else
                            App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);

                    }
                    catch (Exception ex)
                    {
                        App.ServiceLocator.Logger.LogException(ex, "MyProfileViewModel.UploadPhotoFromCamera");
                        this.Photo = prevPhoto;

                        // On Android an InvalidOperationException gets the camera-lock message and
                        // the app is closed once it is dismissed.
                        if (Device.OS == TargetPlatform.Android && ex is InvalidOperationException)
                            App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorCameraLock, AppResources.Ok, () =>
                            {
                                App.ServiceLocator.Platform.KillApp();
                            });
                        else
                            App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
                    }

                    // Reached after every outcome of the try, so busy is cleared whether the
                    // upload succeeded, was cancelled or failed.
                    IsBusy = false;
                }
            }
        }

        private async Task UploadPhotoFromGallery()
        {
            // Needs the photos permission and picking support; otherwise the no-permission message
            // is shown and nothing changes.
            var galleryPermissionStatus = await Helper.GetPermissionStatus(Permission.Photos);
            if (galleryPermissionStatus != PermissionStatus.Granted || !CrossMedia.Current.IsPickPhotoSupported)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorGalleryNoPermission, AppResources.Ok);
            }
            else
            {
                // Same restore-on-cancel-or-failure handling as the camera path, with the photo
                // picked from the gallery.
                var prevPhoto = Photo;

                try
                {
                    this.Photo = null;

                    var photo = await CrossMedia.Current.PickPhotoAsync();

                    if (photo != null)
                    {
                        IsBusy = true;
                        await Helper.UploadFile(photo);
                        await LoadAsync();
                    }
                    else
                    {
                        this.Photo = prevPhoto;
                    }
                }
                catch (ApiException ex)
                {
                    this.Photo = prevPhoto;
                    if (ex.HttpStatusCode == System.Net.HttpStatusCode.NotAcceptable)
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorPhotoExplicit, AppResources.Ok);
                    else if (ex.HttpStatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorPhotoNoFace, AppResources.Ok);
                    else
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
                }
                catch (Exception ex)
                {
                    App.ServiceLocator.Logger.LogException(ex, "MyProfileViewModel.UploadPhotoFromGallery");
                    this.Photo = prevPhoto;

                    if (Device.OS == TargetPlatform.Android && ex is InvalidOperationException)
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorCameraLock, AppResources.Ok, () =>
                        {
                            App.ServiceLocator.Platform.KillApp();
                        });
                    else
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
                }

                IsBusy = false;
            }
        }
    }
}
