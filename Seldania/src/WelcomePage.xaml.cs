namespace Seldania
{
	using System;
	using System.Reflection;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	public partial class WelcomePage : ContentPage
	{
		Page _pageLogin;
		Page _pageRegister;
		bool _isPageVisible;
		bool _executingLogin = false;
		bool _executingRegister = false;
		bool _isPulseAnimationRunning = false;

		/// <summary>
		/// used to keep track of animation loop status
		/// </summary>
		private System.Collections.Generic.Dictionary<VisualElement, bool> _isAnimationRunning =  new System.Collections.Generic.Dictionary<VisualElement, bool>();

		#region INIT

		/// <summary>
		/// Initializes a new instance of the <see cref="Seldania.WelcomePage"/> class.
		/// </summary>
		public WelcomePage ()
		{
			InitializeComponent ();
			NavigationPage.SetBackButtonTitle (this, "");
			NavigationPage.SetHasNavigationBar (this, false);
		}

		/// <summary>
		/// Raises the appearing event.
		/// </summary>
		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			_isPageVisible = true;

			// Anchor is the pivot point as a fraction of the element's size. Both logo parts use
			// it so they turn around the same point.
			double lAnchorX = 0.4990240728692258;
			double lAnchorY = 0.5283018867924528;

			StartRotate (lh, lAnchorX, lAnchorY, rotationDuration: 2000, pauseDuration: 3000);
			StartRotate (lv, lAnchorX, lAnchorY, rotationDuration: 1000, pauseDuration: 4000);

			// New pages are built on every appearance, so a page that was pushed before is never
			// pushed a second time.
			_pageLogin = new LoginPage (null);
			_pageRegister = new RegisterPage ();
		}

		/// <summary>
		/// Raises the disappearing event.
		/// </summary>
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();

			_isPageVisible = false;

			StopRotate (lh);
			StopRotate (lv);
		}

		#endregion

		#region HANDLERS

		/// <summary>
		/// Handles the login clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		public async void HandleLoginClicked (object sender, EventArgs e)
		{
			// Ignores repeated taps while a push is in progress. The flag is reset even if the
			// push throws.
			if (!_executingLogin) {
				_executingLogin = true;
				try {
					await Navigation.PushAsync (_pageLogin);
				} finally {
					_executingLogin = false;
				}
			}
		}

		/// <summary>
		/// Handles the register clicked.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		public async void HandleRegisterClicked (object sender, EventArgs e)
		{
			// The grid's tap gesture and the Register button share this handler, so both go
			// through the same guard.
			if (!_executingRegister) {
				_executingRegister = true;
				try {
					await Navigation.PushAsync (_pageRegister);
				} finally {
					_executingRegister = false;
				}
			}
		}

		#endregion

		#region ANIMATIONS

		protected void StartPulse (VisualElement element, double scaleEnd = 1.5)
		{
			string lAnimationName = "loop";

			// Aborting first means calling this again restarts the pulse instead of stacking a
			// second one under the same name.
			if (element.AnimationIsRunning (lAnimationName)) {
				element.AbortAnimation (lAnimationName);
			}

			Animation storyboard = new Animation ();

			double scaleStart = 1.0;
			double scaleMid = scaleEnd;

			Easing easeIn = Easing.SpringIn;
			Easing easeOut = Easing.CubicOut;

			storyboard.Add (0.0, 0.3, new Animation (x => element.Scale = x, scaleStart, scaleMid, easeIn));
			storyboard.Add (0.3, 1.0, new Animation (x => element.Scale = x, scaleMid, scaleStart, easeOut));

			element.Animate (
				name: lAnimationName,
				animation: storyboard,
				rate: 16, // 60fps, independent of velocity
				length: 1000,
				easing: null,
				finished: (f, a) => {
					foreach (var child in storyboard) {
						var fieldInfo =
							child.GetType ().GetTypeInfo ().GetDeclaredField ("_finishedTriggered") ??
							child.GetType ().GetTypeInfo ().GetDeclaredField ("finishedTriggered");

						if (fieldInfo != null) {
							fieldInfo.SetValue (child, false);
						}
					}
				},
				repeat: () => false);
			}

		protected void StartRotate (VisualElement element, double anchorX, double anchorY, double rotationDuration, double pauseDuration)
		{
			string lAnimationName = "rotate";

			// reset status for this element
			_isAnimationRunning [element] = true; 

			if (element.AnimationIsRunning (lAnimationName)) {
				element.AbortAnimation (lAnimationName);
			}

			#region ANIMATION SETUP

			Animation storyboard = new Animation ();

			// percentage animation: rotation/(rotation + pause)
			double factor_after_rotation = 
				rotationDuration / (rotationDuration + pauseDuration);
			
			// Phase 0: An entire rotation

			storyboard.Add (0.0, factor_after_rotation, 
				new Animation (x => element.Rotation = x, 0, 360, Easing.Linear)
			);

			// Phase 1: No visible rotation (pause)
			storyboard.Add (factor_after_rotation, 1.0, 
				new Animation (x => element.Scale = x, 1.0, 1.0, Easing.Linear)
			);

			#endregion

			// need to set this, otherwise Animation on iOS will spin around left-middlish
			element.AnchorX = anchorX;
			element.AnchorY = anchorY;

			element.Animate (
				name: lAnimationName,
				animation: storyboard,
				rate: 16, // 60fps, independent of velocity
				length: (uint)(rotationDuration + pauseDuration),
				easing: null,
				finished: (f, a) => {
					// After each pass, resets the finished flag on every child animation by
					// reflection so the phases run again on the next repeat. Both field names are
					// tried, and if neither exists the reset is silently skipped.
					foreach (var child in storyboard) {
						var fieldInfo =
							child.GetType ().GetTypeInfo ().GetDeclaredField ("_finishedTriggered") ??
							child.GetType ().GetTypeInfo ().GetDeclaredField ("finishedTriggered");

						if (fieldInfo != null) {
							fieldInfo.SetValue (child, false);
						}
					}
				},
				// keep rotating only if conditions are met
				repeat: () => _isAnimationRunning.ContainsKey(element) && _isAnimationRunning[element]
				);
		}

		protected void StopRotate (VisualElement element)
		{
			_isAnimationRunning [element] = false;
		}

		#endregion
	}
}
