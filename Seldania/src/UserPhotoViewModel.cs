/*
 * Backs a zoomable user photo view. Gesture commands from MR.Gestures are bound to virtual
 * handlers, and the pinch and pan handlers update the Scale and Translation properties the view
 * binds to. Pinching scales the photo between 1x and 5x. Panning moves it only while zoomed. Both
 * then clamp the translation to half the extra width and height that zooming adds. The other
 * handlers are empty virtual methods a subclass can override.
 */
using MR.Gestures;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Seldania
{
    public class UserPhotoViewModel : BaseViewModel
    {
        public ICommand DownCommand { get; protected set; }
        public ICommand UpCommand { get; protected set; }
        public ICommand TappingCommand { get; protected set; }
        public ICommand TappedCommand { get; protected set; }
        public ICommand DoubleTappedCommand { get; protected set; }
        public ICommand LongPressingCommand { get; protected set; }
        public ICommand LongPressedCommand { get; protected set; }
        public ICommand PinchingCommand { get; protected set; }
        public ICommand PinchedCommand { get; protected set; }
        public ICommand PanningCommand { get; protected set; }
        public ICommand PannedCommand { get; protected set; }
        public ICommand SwipedCommand { get; protected set; }
        public ICommand RotatingCommand { get; protected set; }
        public ICommand RotatedCommand { get; protected set; }

        /// <summary>
        /// The commands are created once here. The user constructor chains to this one, so the
        /// commands exist either way.
        /// </summary>
        public UserPhotoViewModel()
        {
            DownCommand = new Command<MR.Gestures.DownUpEventArgs>(OnDown);
            UpCommand = new Command<MR.Gestures.DownUpEventArgs>(OnUp);
            TappingCommand = new Command<MR.Gestures.TapEventArgs>(OnTapping);
            TappedCommand = new Command<MR.Gestures.TapEventArgs>(OnTapped);
            DoubleTappedCommand = new Command<MR.Gestures.TapEventArgs>(OnDoubleTapped);
            LongPressingCommand = new Command<MR.Gestures.LongPressEventArgs>(OnLongPressing);
            LongPressedCommand = new Command<MR.Gestures.LongPressEventArgs>(OnLongPressed);
            PinchingCommand = new Command<MR.Gestures.PinchEventArgs>(OnPinching);
            PinchedCommand = new Command<MR.Gestures.PinchEventArgs>(OnPinched);
            PanningCommand = new Command<MR.Gestures.PanEventArgs>(OnPanning);
            PannedCommand = new Command<MR.Gestures.PanEventArgs>(OnPanned);
            SwipedCommand = new Command<MR.Gestures.SwipeEventArgs>(OnSwiped);
            RotatingCommand = new Command<MR.Gestures.RotateEventArgs>(OnRotating);
            RotatedCommand = new Command<MR.Gestures.RotateEventArgs>(OnRotated);
        }

        /// <summary>
        /// user must be non-null. The photo is looked up once, by user id at normal size, when the
        /// view model is built.
        /// </summary>
        public UserPhotoViewModel(User user) : this()
        {
            UserName = user.Name;
            UserPhoto = Repository.Photos.Get(user.Id, UserPhotoSize.Normal);
        }

        public string UserName { get; private set; }
        public string UserPhoto { get; private set; }

        /// <summary>
        /// The anchor starts at the centre, which matches the symmetric plus-or-minus limit that
        /// ForceValidPosition applies.
        /// </summary>
        protected double anchorX = 0.5;
        public double AnchorX
        {
            get { return anchorX; }
            set { SetProperty(ref anchorX, value); }
        }

        protected double anchorY = 0.5;
        public double AnchorY
        {
            get { return anchorY; }
            set { SetProperty(ref anchorY, value); }
        }

        protected double rotation;
        public double Rotation
        {
            get { return rotation; }
            set { SetProperty(ref rotation, value); }
        }

        /// <summary>
        /// A value of 1 means unzoomed; OnPinching keeps the value between 1 and 5.
        /// </summary>
        protected double scale = 1;
        public double Scale
        {
            get { return scale; }
            set { SetProperty(ref scale, value); }
        }

        protected double translationX;
        public double TranslationX
        {
            get { return translationX; }
            set { SetProperty(ref translationX, value); }
        }

        protected double translationY;
        public double TranslationY
        {
            get { return translationY; }
            set { SetProperty(ref translationY, value); }
        }

        #region Gestures

        /// <summary>
        /// These hooks do nothing unless a subclass overrides them.
        /// </summary>
        protected virtual void OnDown(MR.Gestures.DownUpEventArgs e)
        {
        }

        protected virtual void OnUp(MR.Gestures.DownUpEventArgs e)
        {
        }

        protected virtual void OnTapping(MR.Gestures.TapEventArgs e)
        {
        }

        protected virtual void OnTapped(MR.Gestures.TapEventArgs e)
        {
        }

        protected virtual void OnDoubleTapped(MR.Gestures.TapEventArgs e)
        {
        }

        protected virtual void OnLongPressing(MR.Gestures.LongPressEventArgs e)
        {
        }

        protected virtual void OnLongPressed(MR.Gestures.LongPressEventArgs e)
        {
        }

        protected virtual void OnPinching(MR.Gestures.PinchEventArgs e)
        {
            // Pinch deltas multiply. Scale 4 with DeltaScale 1.5 gives 6, which is capped to 5.
            // Scale 1 with DeltaScale 0.8 gives 0.8, which is raised to 1.
            Scale = Math.Min(5, Math.Max(1, Scale * e.DeltaScale));

            // Zooming out lowers the allowed offset, so the current translation is clamped again
            // right after the scale changes.
            ForceValidPosition(e.ViewPosition);
        }

        /// <summary>
        /// The limit on each axis is half the extra size zooming adds. A view 200 wide at Scale 2
        /// allows (400 - 200) / 2 = 100, so TranslationX 150 becomes 100 and -150 becomes -100. At
        /// Scale 1 the limit is 0, so any offset snaps back to centre.
        /// </summary>
        private void ForceValidPosition(Rectangle position)
        {
            var xInViewMax = (position.Width * Scale - position.Width) / 2;
            if (TranslationX > 0)
            {
                TranslationX = Math.Min(xInViewMax, TranslationX);
            }
            else
            {
                TranslationX = Math.Max(-1 * xInViewMax, TranslationX);
            }

            var yInViewMax = (position.Height * Scale - position.Height) / 2;
            if (TranslationY > 0)
            {
                TranslationY = Math.Min(yInViewMax, TranslationY);
            }
            else
            {
                TranslationY = Math.Max(-1 * yInViewMax, TranslationY);
            }
        }

        protected virtual void OnPinched(MR.Gestures.PinchEventArgs e)
        {
        }

        protected virtual void OnPanning(MR.Gestures.PanEventArgs e)
        {
            // Below 1.03 the photo counts as unzoomed, so a pan resets it to centre instead of
            // moving it; a scale of 1.02 still resets the offset.
            if (Scale > 1.03)
            {
                // Pan deltas are added as they come and then clamped by ForceValidPosition.
                TranslationX = TranslationX + e.DeltaDistance.X;
                TranslationY = TranslationY + e.DeltaDistance.Y;
            }
            else
            {
                TranslationX = 0;
                TranslationY = 0;
            }

            ForceValidPosition(e.ViewPosition);
        }

        protected virtual void OnPanned(MR.Gestures.PanEventArgs e)
        {
        }

        protected virtual void OnSwiped(MR.Gestures.SwipeEventArgs e)
        {
        }

        protected virtual void OnRotating(MR.Gestures.RotateEventArgs e)
        {
        }

        protected virtual void OnRotated(MR.Gestures.RotateEventArgs e)
        {
        }
        #endregion
    }
}
