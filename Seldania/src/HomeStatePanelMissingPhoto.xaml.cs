/*
 * Asks the user for a profile photo, picked from the gallery or taken with the front camera, and
 * stores the uploaded result. Each tap handler first checks capability and permission. It then
 * runs the resize-and-upload inside ThreadHelper.RunAtomic under a per-source key, setting the
 * view model busy and saving any returned path to the photo repository. A sync is queued
 * afterwards. The title is chosen every time the panel appears.
 */
using System;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class HomeStatePanelMissingPhoto : BaseContentView
  {
    /// <summary>
    /// Yields null when the binding context is not an ActivityModel.
    /// </summary>
    private ActivityModel _viewModel => BindingContext as ActivityModel;

    public HomeStatePanelMissingPhoto()
    {
      this.InitializeComponent();
    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();
      // Runs on every binding-context change and passes the new context cast as an ActivityModel,
      // or null for any other type.
      this.AddActivityIndicator(this.BindingContext as ActivityModel, App.PrimaryColor);
    }

    public override void OnAppearing(Page page, bool animated)
    {
      base.OnAppearing(page, animated);
      Animations.Enter(this._body, page.Width, animated, 500);
      // The pulse started here is stopped in OnDisappearing, so the two calls must stay paired.
      Animations.StartPulse(this._lock, 1.2, 2000);

      // Any status other than NotApproved, such as having no photo yet, shows the upload prompt
      // instead.
      if (this.State.User.PhotoStatus == UserPhotoStatus.NotApproved)
      {
        this.lblTitle.Text = AppResources.PhotoNotApproved;
      }
      else
      {
        this.lblTitle.Text = AppResources.UploadPhotoToContinue;
      }
    }

    public override void OnDisappearing(bool animated)
    {
      base.OnDisappearing(animated);
      Animations.Exit(this._body, animated);
      Animations.StopPulse(this._lock);
    }

    protected async void HandleCameraClicked(object sender, EventArgs args)
    {
      // Camera availability is checked before the permission lookup, so a device without a camera
      // skips that lookup entirely.
      if (!CrossMedia.Current.IsCameraAvailable)
      {
        await Popup.DisplayAlertAsync(this, AppResources.Error, AppResources.ErrorCameraNotAvailable, AppResources.Ok);
        return;
      }

      var status = await Helper.GetPermissionStatus(Permission.Camera);
      // A denied permission and unsupported capture show the same message as a missing camera.
      if (status != PermissionStatus.Granted || !CrossMedia.Current.IsTakePhotoSupported)
      {
        await Popup.DisplayAlertAsync(this, AppResources.Error, AppResources.ErrorCameraNotAvailable, AppResources.Ok);
        return;
      }

      await ThreadHelper.RunAtomic("HomeStatePanelMissingPhoto.Camera", async () =>
      {
        this._viewModel.IsBusy = true;
        // The capture call is passed as a factory, so the camera opens only inside the atomic
        // section.
        var path = await Helper.ResizeAndUploadFile(this.Page, () => CrossMedia.Current.TakePhotoAsync(
            new StoreCameraMediaOptions { Directory = "temp", Name = "photo.jpg", DefaultCamera = CameraDevice.Front }));

        if (path != null)
        {
          // IsBusy stays true on success; only the null-path branch clears it.
          this.Repository.Photos.InsertOrReplace(this.State.User.Id, UserPhotoSize.Normal, path);
        }
        else
        {
          this._viewModel.IsBusy = false;
        }
      });

      // Queued after the atomic block returns, whether or not a photo was stored.
      App.Instance.QueueSync();
    }

    protected async void HandlePhotoLibraryClicked(object sender, EventArgs args)
    {
      var status = await Helper.GetPermissionStatus(Permission.Photos);
      if (status != PermissionStatus.Granted || !CrossMedia.Current.IsPickPhotoSupported)
      {
        await Popup.DisplayAlertAsync(this, AppResources.Error, AppResources.MessageErrorGalleryNoPermission, AppResources.Ok);
        return;
      }

      await ThreadHelper.RunAtomic("HomeStatePanelMissingPhoto.Gallery", async () =>
      {
        this._viewModel.IsBusy = true;
        // Mirrors the camera flow, but with no device-availability pre-check.
        var path = await Helper.ResizeAndUploadFile(this.Page, () => CrossMedia.Current.PickPhotoAsync());
        if (path != null)
        {
          this.Repository.Photos.InsertOrReplace(this.State.User.Id, UserPhotoSize.Normal, path);
        }
        else
        {
          this._viewModel.IsBusy = false;
        }
      });

      App.Instance.QueueSync();
    }
  }
}
