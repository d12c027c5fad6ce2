/*
 * Shows another user's profile by id and offers blocking and reporting. The constructor wires
 * three commands and sets IsBusy, and LoadAsync must then be called to fetch the user. A
 * successful load clears IsBusy; a failed one shows an error and pops the page. Block and report
 * ask for confirmation first, then run their API call inside the confirmation callback under a
 * per-command flag and the busy state.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{
    public class UserViewModel : BaseViewModel
    {
        /// <summary>
        /// Id passed to every API call here; it is fixed for the object's lifetime.
        /// </summary>
        private string _userId;

        private JsonUser _user;

        public UserViewModel(INavigation navigation, string userId) : base(navigation)
        {
            _userId = userId;

            InfoPhotoHiddenCommand = new Command(ExecuteInfoPhotoHiddenCommand);
            ReportUserCommand = new Command(ExecuteReportUserCommand);
            BlockUserCommand = new Command(ExecuteBlockUserCommand);
            // Stays true until LoadAsync succeeds; a failed load leaves it set and navigates away
            // instead.
            IsBusy = true;
        }

        public async Task LoadAsync()
        {
            JsonUser user = null;
            Exception exception = null;
            try
            {
                user = await App.ServiceLocator.Api.GetUser(_userId);
            }
            catch (Exception ex)
            {
                App.ServiceLocator.Logger.LogException(ex, "UserViewModel.LoadAsync");
                exception = ex;
            }

            // A null user returned without an exception is also treated as a failure.
            var success = exception == null && user != null;
            if (!success)
            {
                App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorLoadUser, AppResources.Ok,
                    () => _navigation.PopAsync());
                return;
            }

            // The location name is resolved locally from the coordinates and replaces the server's
            // name only when it is non-empty; without both coordinates the server's name stays.
            if (user.LocationLatitude != null && user.LocationLongitude != null)
            {
                var newLocationName = await Helper.GetPositionName(user.LocationLatitude.Value, user.LocationLongitude.Value);
                if(!string.IsNullOrEmpty(newLocationName))
                    user.LocationName = newLocationName;
            }

            // User is assigned last, so bindings first see the user with its final location name.
            this.User = user;
            IsBusy = false;
        }

        public IState State
        {
            get
            {
                // Read through on every access; no change notification is raised for it.
                return App.ServiceLocator.State;
            }
        }

        public Command InfoPhotoHiddenCommand { get; private set; }

        public Command ReportUserCommand { get; private set; }

        public Command BlockUserCommand { get; private set; }

        public JsonUser User
        {
            get
            {
                return _user;
            }

            set
            {
                if (!Object.Equals(value, this._user))
                {
                    this._user = value;
                    NotifyPropertyChanged("User");
                    NotifyPropertyChanged("IsPhotoHidden");
                }
            }
        }

        public bool IsPhotoHidden
        {
            get
            {
                // Also true before loading, since User is null then.
                return User == null || String.IsNullOrWhiteSpace(User.Photo);
            }
        }

        private bool _executingInfoPhotoHidden;
        protected void ExecuteInfoPhotoHiddenCommand()
        {
            // The explanation is shown only for a loaded user who has no photo.
            if (User == null || _executingInfoPhotoHidden || !IsPhotoHidden)
                return;

            _executingInfoPhotoHidden = true;

            App.UIDispatcher.DisplayAlert(AppResources.TitleInfoPhotoHidden, String.Format(AppResources.ConfirmLike, User.Name), AppResources.Ok);

            _executingInfoPhotoHidden = false;
        }

        private bool _executingBlockUserCommand;

        protected void ExecuteBlockUserCommand()
        {
            if (User == null || _executingBlockUserCommand)
                return;

            // The guard flag is set only after the user confirms, so it blocks a second request
            // only while the API call runs, not while the question is open.
            App.UIDispatcher.DisplayQuestion(AppResources.BlockUser, String.Format(AppResources.MessageBlockUser, User.Name), AppResources.Yes, AppResources.No, async () =>
            {
                _executingBlockUserCommand = true;

                var success = false;
                try
                {
                    IsBusy = true;

                    await App.ServiceLocator.Api.BlockUser(_userId);

                    success = true;
                }
                catch (Exception ex)
                {
                    App.ServiceLocator.Logger.LogException(ex, "UserViewModel.ExecuteBlockUserCommand");
                }
                finally
                {
                    _executingBlockUserCommand = false;
                    IsBusy = false;
                }

                if (!success)
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorGenericMessage, AppResources.Ok);
                }
                else
                {
                    // User.Name is read after the await; User is assigned only in LoadAsync within
                    // this class.
                    App.UIDispatcher.DisplayAlert(AppResources.TitleBlockUserSuccess, String.Format(AppResources.MessageBlockUserSuccess, User.Name), AppResources.Ok);
                }
            });
        }

        private bool _executingReportUser;

        protected void ExecuteReportUserCommand()
        {
            if(User == null || _executingReportUser)
                return;
            
            App.UIDispatcher.DisplayQuestion(AppResources.ReportUser, String.Format(AppResources.MessageReportUser, User.Name), AppResources.Yes, AppResources.No, async () =>
            {
                _executingReportUser = true;

                var success = false;
                try
                {
                    // Order matters: the chosen entry's index is cast to ReportReason, so index 0
                    // (language) becomes (ReportReason)0, and so on; reordering this array changes
                    // which reason is sent.
                    var reportReasons = new[]
                    {
                        AppResources.ReportReasonLanguage,
                        AppResources.ReportReasonSpam,
                        AppResources.ReportReasonBadPhoto
                    };
                    var response = await App.Instance.MainPage.DisplayActionSheet(AppResources.ReportUser, AppResources.Cancel, null, reportReasons);
                    // An early return still runs the finally block, but it also skips the result
                    // alerts, so cancelling shows nothing. A null response comes from dismissing
                    // the sheet.
                    if (response == null || response == AppResources.Cancel)
                        return;

                    // The busy state starts only after a reason is picked, not while the sheet is
                    // open.
                    IsBusy = true;

                    var reason = (ReportReason)Array.IndexOf(reportReasons, response);
                    await App.ServiceLocator.Api.ReportUser(_userId, reason);

                    success = true;
                }
                catch (Exception ex)
                {
                    App.ServiceLocator.Logger.LogException(ex, "UserViewModel.ExecuteReportUserCommand");
                }
                finally
                {
                    _executingReportUser = false;
                    IsBusy = false;
                }

                if (!success)
                {
                    App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.ErrorGenericMessage, AppResources.Ok);
                }
                else
                {
                    App.UIDispatcher.DisplayAlert(AppResources.TitleReportUserSuccess, String.Format(AppResources.MessageReportUserSuccess, User.Name), AppResources.Ok);
                }
            });
        }
    }
}
