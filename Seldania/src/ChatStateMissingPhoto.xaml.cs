/*
 * Shows a chat screen for users who still need an approved photo. On appearing it locks the menu,
 * titles itself from the user's photo status, and either starts a five-panel tutorial carousel or
 * reveals the main body. The tutorial handlers slide between panels using the page width that
 * OnAppearing stores, so OnAppearing must run before any of them. Each panel draws its SVG once,
 * when it first gets a height. The edit-photo action sheet leads to camera or gallery upload,
 * which upload the file, force a sync, turn API status codes into alerts and toggle the view
 * model's busy flag.
 */
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using XamSvg.XamForms;
using System;

namespace Seldania
{
    public partial class ChatStateMissingPhoto : BaseContentView
    {
        /// <summary>
        /// Assigned only in OnAppearing; every tutorial and body transition reads its Width, so it
        /// is null until the view has appeared once.
        /// </summary>
        private Page _page;

        public ChatStateMissingPhoto()
        {
            InitializeComponent();
            this.AddActivityIndicator(_viewModel, App.PrimaryColor);
        }

        /// <summary>
        /// Checks panels 1 to 5 in order and moves on only from the first visible one; panel 5
        /// hands over to body. If no panel is visible, a tap does nothing. Each branch returns, so
        /// one tap moves at most one step.
        /// </summary>
        void HandleTutorialNext(object sender, EventArgs e)
        {
            if (tutorial1.IsVisible)
            {
                this.Hide(tutorial1, _page.Width);
                this.EnterRight(tutorial2, _page.Width);
                return;
            }

            if (tutorial2.IsVisible)
            {
                this.Hide(tutorial2, _page.Width);
                this.EnterRight(tutorial3, _page.Width);
                return;
            }

            if (tutorial3.IsVisible)
            {
                this.Hide(tutorial3, _page.Width);
                this.EnterRight(tutorial4, _page.Width);
                return;
            }

            if (tutorial4.IsVisible)
            {
                this.Hide(tutorial4, _page.Width);
                this.EnterRight(tutorial5, _page.Width);
                return;
            }

            if (tutorial5.IsVisible)
            {
                this.Hide(tutorial5, _page.Width);
                this.EnterRight(body, _page.Width);
                return;
            }
        }

        /// <summary>
        /// Mirrors HandleTutorialNext in reverse, from 5 down to 2. There is no branch for panel 1,
        /// so Back on the first panel does nothing and never leaves the tutorial.
        /// </summary>
        void HandleTutorialBack(object sender, EventArgs e)
        {
            if (tutorial5.IsVisible)
            {
                this.Hide(tutorial5, _page.Width);
                this.EnterLeft(tutorial4, _page.Width);
                return;
            }

            if (tutorial4.IsVisible)
            {
                this.Hide(tutorial4, _page.Width);
                this.EnterLeft(tutorial3, _page.Width);
                return;
            }

            if (tutorial3.IsVisible)
            {
                this.Hide(tutorial3, _page.Width);
                this.EnterLeft(tutorial2, _page.Width);
                return;
            }

            if (tutorial2.IsVisible)
            {
                this.Hide(tutorial2, _page.Width);
                this.EnterLeft(tutorial1, _page.Width);
                return;
            }
        }

        /// <summary>
        /// Hides all five panels whatever is showing, then uses Enter rather than EnterRight to
        /// bring in body.
        /// </summary>
        void HandleTutorialClose(object sender, EventArgs e)
        {
            this.Hide(tutorial1, _page.Width);
            this.Hide(tutorial2, _page.Width);
            this.Hide(tutorial3, _page.Width);
            this.Hide(tutorial4, _page.Width);
            this.Hide(tutorial5, _page.Width);
            this.Enter(body, _page.Width);
        }

        /// <summary>
        /// Each size handler passes its own resource name. The `as` cast gives null for a sender
        /// that is not a ContentView, and RenderSvg ignores null.
        /// </summary>
        void HandleTutorial1SizeChanged(object sender, EventArgs e)
        {
            RenderSvg(sender as ContentView, "tutorial1");
        }

        void HandleTutorial2SizeChanged(object sender, EventArgs e)
        {
            RenderSvg(sender as ContentView, "tutorial2");
        }

        void HandleTutorial3SizeChanged(object sender, EventArgs e)
        {
            RenderSvg(sender as ContentView, "tutorial3");
        }

        void HandleTutorial4SizeChanged(object sender, EventArgs e)
        {
            RenderSvg(sender as ContentView, "tutorial4");
        }

        void HandleTutorial5SizeChanged(object sender, EventArgs e)
        {
            RenderSvg(sender as ContentView, "tutorial5");
        }

        /// <summary>
        /// Renders only after layout has given the container a positive height, and only while it
        /// has no content. Later size changes therefore keep the first image and do not rebuild it.
        /// </summary>
        void RenderSvg(ContentView container, string svgFileName)
        {
            if (container != null && container.Height > 0 && container.Content == null)
            {
                var svgImage = new SvgImage
                {
                    Svg = "res:" + svgFileName,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    InputTransparent = true
                };

                // Recolours the SVG's DC1D3D fill to the app's primary colour, so the artwork
                // follows the theme.
                svgImage.ColorMapping = "DC1D3D=" + App.PrimaryColor.ToHexString();

                // Constrains the image along the container's shorter side. For example, 300 wide
                // by 500 tall sets WidthRequest to 300, while 500 wide by 300 tall sets
                // HeightRequest to 300. A square container takes the height branch.
                if (container.Height > container.Width)
                {
                    svgImage.WidthRequest = container.Width;
                }
                else
                {
                    svgImage.HeightRequest = container.Height;
                }

                container.Content = svgImage;
            }
        }

        public void OnAppearing(Page page)
        {
            App.ServiceLocator.State.IsMenuDisabled = true;
            _page = page;

            // NotApproved gets its own title; every other status, including ones not listed here,
            // asks the user to upload.
            if (App.ServiceLocator.State.User.PhotoStatus == UserPhotoStatus.NotApproved)
            {
                lblTitle.Text = AppResources.PhotoNotApproved;
            }
            else
            {
                lblTitle.Text = AppResources.UploadPhotoToContinue;
            }

            // The tutorial runs only for a user with zero matches whose photo has not been
            // rejected. Everyone else goes straight to body.
            if (App.ServiceLocator.State.NumOfMatches == 0 && App.ServiceLocator.State.User.PhotoStatus != UserPhotoStatus.NotApproved)
            {
                // Skips re-entering panel 1 when a panel is already showing from an earlier
                // appearance, so the user resumes where they were. In that case body stays hidden.
                var anyTutorialVisible = tutorial1.IsVisible || tutorial2.IsVisible || tutorial3.IsVisible || tutorial4.IsVisible || tutorial5.IsVisible;
                if (!anyTutorialVisible)
                {
                    this.Enter(tutorial1, _page.Width);
                }
            }
            else
            {
                this.Enter(body, page.Width);
            }
        }

        /// <summary>
        /// Hides only body. Tutorial panels keep their visibility, which is what lets the check in
        /// OnAppearing resume them.
        /// </summary>
        public void OnDisappearing()
        {
            App.ServiceLocator.State.IsMenuDisabled = false;
            this.Exit(body);
        }

        protected void HandleEditPhotoClicked(object sender, EventArgs args)
        {
            // Matches the chosen option by its localized label. Cancel, or any other value, falls
            // through and does nothing. The upload tasks are started without awaiting them.
            App.UIDispatcher.DisplayActionSheet(AppResources.SelectPhoto, new string[] { AppResources.Camera, AppResources.Gallery }, AppResources.Cancel, x =>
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

        /// <summary>
        /// Null whenever BindingContext is not an ActivityModel.
        /// </summary>
        private ActivityModel _viewModel
        {
            get
            {
                return BindingContext as ActivityModel;
            }
        }

        private async Task UploadPhotoFromCamera()
        {
            // Checks for camera hardware before asking for permission, so a device without a
            // camera gets no permission prompt.
            if (!CrossMedia.Current.IsCameraAvailable)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorCameraNotAvailable, AppResources.Ok);
                return;
            }

            var status = await Helper.GetPermissionStatus(Permission.Camera);

            // A denied permission and an unsupported capture give the same alert.
            if (status != PermissionStatus.Granted || !CrossMedia.Current.IsTakePhotoSupported)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorCameraNotAvailable, AppResources.Ok);
                return;
            }

            try
            {
                // Opens on the front camera and always saves under the same temp/photo.jpg name.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    Directory = "temp",
                    Name = "photo.jpg",
                    DefaultCamera = CameraDevice.Front
                });

                if (file != null)
                {
                    // Busy is set only after a photo exists, so cancelling the camera never shows
                    // the indicator. The early returns above happen before busy is set.
                    _viewModel.IsBusy = true;
                    await Helper.UploadFile(file);
                    // Syncs after a successful upload so app state picks up the new photo status.
                    await App.Instance.ForceSync();
                }
            }
            catch (ApiException e)
            {
                // Maps server rejections to messages: 406 means explicit content, 412 means no
                // face detected, and any other status gets the generic upload error.
                if (e.HttpStatusCode == System.Net.HttpStatusCode.NotAcceptable)
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorPhotoExplicit, AppResources.Ok);
                }
                else if (e.HttpStatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorPhotoNoFace, AppResources.Ok);
                }
                else
                {

                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                App.ServiceLocator.Logger.LogException(e, "ChatStateMissingPhoto.UploadPhotoFromCamera");
                // On Android an InvalidOperationException is treated as a locked camera. Once the
                // user dismisses the alert, the app is killed.
                if (Device.OS == TargetPlatform.Android)
                {
                    if (e is InvalidOperationException)
                    {
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorCameraLock, AppResources.Ok, () =>
                        {
                            App.ServiceLocator.Platform.KillApp();
                        });
                    }
                    else
                    {
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
                    }
                }
                else
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
                }
            }
            // Reached after success and after either catch block, so busy is cleared on every path
            // that passed the permission checks.
            _viewModel.IsBusy = false;
        }

        private async Task UploadPhotoFromGallery()
        {
            // The gallery path has no hardware check. It asks for Photos permission and whether
            // picking is supported.
            var status = await Helper.GetPermissionStatus(Permission.Photos);

            if (status != PermissionStatus.Granted || !CrossMedia.Current.IsPickPhotoSupported)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorGalleryNoPermission, AppResources.Ok);
                return;
            }

            try
            {
                var file = await CrossMedia.Current.PickPhotoAsync();
                // A null result from the picker uploads nothing and leaves busy unset.
                if (file != null)
                {
                    _viewModel.IsBusy = true;
                    await Helper.UploadFile(file);
                    await App.Instance.ForceSync();
                }
            }
            catch (ApiException e)
            {
                // Uses the same status-to-message mapping as the camera path, checked in the
                // opposite order.
                if (e.HttpStatusCode == System.Net.HttpStatusCode.PreconditionFailed)
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorPhotoNoFace, AppResources.Ok);
                }
                else if (e.HttpStatusCode == System.Net.HttpStatusCode.NotAcceptable)
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorPhotoExplicit, AppResources.Ok);
                }
                else
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                App.ServiceLocator.Logger.LogException(e, "ChatStateMissingPhoto.UploadPhotoFromGallery");
                if (Device.OS == TargetPlatform.Android)
                {
                    if (e is InvalidOperationException)
                    {
                        // Gallery failures on Android also show the camera-lock message and end
                        // the app when they are InvalidOperationException.
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorCameraLock, AppResources.Ok, () =>
                        {
                            App.ServiceLocator.Platform.KillApp();
                        });
                    }
                    else
                    {
                        App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
                    }
                }
                else
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorUploadPhoto, AppResources.Ok);
                }
            }
            // Clears busy after success or after a handled error, as in the camera path.
            _viewModel.IsBusy = false;
        }
    }
}
