/*
 * Base view models. ActivityModel exposes a busy flag and its inverse. BaseViewModel adds a title,
 * an icon, an optional navigation handle and a visibility flag that OnAppearing and OnDisappearing
 * switch.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{
    public class BaseViewModel : ActivityModel
    {
        protected INavigation _navigation;
        public bool IsVisible { get; private set; }

        public IState State => DependencyService.Get<IState>();
        protected IApi Api => DependencyService.Get<IApi>();
        protected ILogger Logger => DependencyService.Get<ILogger>();
        protected IPopupService Popup => DependencyService.Get<IPopupService>();
        protected IConfiguration Configuration => DependencyService.Get<IConfiguration>();
        protected ILocalize Localize => DependencyService.Get<ILocalize>();
        protected IRepository Repository => DependencyService.Get<IRepository>();
        protected IChatMessageManager ChatMessageManager => DependencyService.Get<IChatMessageManager>();

        /// <summary>
        /// Sets the field and notifies under the caller's name, only on a real change.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        string _title;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (!object.Equals(_title, value))
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        string _icon;
        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                if (!object.Equals(_icon, value))
                {
                    _icon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        #region Constructors

        public BaseViewModel() : base()
        {
            // Starts as an empty string, not null; the navigation constructor chains here, so it
            // starts the same way.
            Title = string.Empty;
        }

        public BaseViewModel(INavigation navigation) : this()
        {
            _navigation = navigation;
        }

        #endregion

        #region Life Cycle
        /// <summary>
        /// Overrides must call the base method, or IsVisible stops tracking the page.
        /// </summary>
        public virtual Task OnAppearing()
        {
            IsVisible = true;
            return Task.CompletedTask;
        }

        public virtual Task OnDisappearing()
        {
            IsVisible = false;
            return Task.CompletedTask;
        }

        #endregion
    }

    public class ActivityModel : ObservableObject
    {
        bool _isBusy;

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                // Notifies only on a real change, and also raises IsNotBusy, because that property
                // just inverts this one.
                if (!object.Equals(_isBusy, value))
                {
                    _isBusy = value;
                    NotifyPropertyChanged("IsBusy");
                    NotifyPropertyChanged("IsNotBusy");
                }
            }
        }

        public bool IsNotBusy
        {
            get
            {
                return !IsBusy;
            }
        }
    }
}
