/*
 * Slides elements in and out by animating TranslationX between 0 and plus or minus pageWidth,
 * setting IsVisible before entering and after exiting, and runs looping pulse and rotate
 * storyboards. Each loop repeats while its flag is true, so stopping lets the current cycle
 * finish. Pulse shares one flag across all elements, while rotate keeps one flag per element.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Seldania
{
	public class BaseContentView : ContentView
	{
		/// <summary>
		/// StopPulse ignores its element argument, so clearing this flag ends every pulse loop at
		/// the end of its cycle.
		/// </summary>
		bool _isPulseAnimationRunning;
		Dictionary<VisualElement, bool> _isAnimationRunning = new Dictionary<VisualElement, bool>();

		/// <summary>
		/// The page the view is shown on, from its last OnAppearing.
		/// </summary>
		protected internal Page Page;

		protected AnimationHelper Animations = new AnimationHelper();

		protected IState State => DependencyService.Get<IState>();
		protected IApi Api => DependencyService.Get<IApi>();
		protected ILogger Logger => DependencyService.Get<ILogger>();
		protected IPopupService Popup => DependencyService.Get<IPopupService>();
		protected IConfiguration Configuration => DependencyService.Get<IConfiguration>();
		protected ILocalize Localize => DependencyService.Get<ILocalize>();
		protected IRepository Repository => DependencyService.Get<IRepository>();

		public virtual void OnAppearing(Page page, bool animated = false)
		{
			Page = page;
		}

		public virtual void OnDisappearing(bool animated = false)
		{
		}

		/// <summary>
		/// A banner in the container on ChatPage's terms (ads on, more than one match), once the
		/// view has its width.
		/// </summary>
		protected void RefreshBanner(ContentView container)
		{
			if (!Configuration.EnableAds || State.NumOfMatches <= 1)
			{
				ClearBanner(container);
				return;
			}
			var unitId = Device.OnPlatform<string>(Configuration.AdMobUnitId_iOS, Configuration.AdMobUnitId_Android, null);
			if (container.Content == null && Width >= 10 && !string.IsNullOrEmpty(unitId))
			{
				container.Content = new Ad { AdUnitId = unitId, PageSize = new Size(Width, Height) };
			}
		}

		protected void ClearBanner(ContentView container)
		{
			container.Content = null;
		}


		/// <summary>
		/// Visibility is checked at call time. After 500 ms the element is placed at pageWidth and
		/// springs to 0 on the caller's synchronization context, which must exist.
		/// </summary>
		protected void Enter(VisualElement element, double pageWidth)
		{
			if (!element.IsVisible)
			{
				Task.Delay(500).ContinueWith((task) =>
				{
					element.TranslationX = pageWidth;
					element.IsVisible = true;
					element.Animate("enter", x => element.TranslationX = x, element.TranslationX, 0, 16, 500, Easing.SpringOut);

				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
		}

		protected void Exit(VisualElement element)
		{
			element.IsVisible = false;
		}

		protected void ExitLeft(VisualElement element, double pageWidth)
		{
			// The last lambda is the repeat callback. When the 500 ms slide ends, it hides the
			// element and returns false, so the slide runs once and TranslationX stays at
			// -pageWidth.
			element.Animate("exitleft", x => element.TranslationX = x, element.TranslationX, -1 * pageWidth, 16, 500, Easing.SinOut, null, () =>
			{
				element.IsVisible = false;
				return false;
			});
		}

		protected void Hide(VisualElement element, double pageWidth)
		{
			element.IsVisible = false;
		}

		protected void ExitRight(VisualElement element, double pageWidth)
		{
			if (element.IsVisible)
			{
				element.Animate("exitright", x => element.TranslationX = x, element.TranslationX, pageWidth, 16, 500, Easing.SpringOut, null, () =>
				{
					element.IsVisible = false;
					return false;
				});
			}
		}

		protected void EnterLeft(VisualElement element, double pageWidth)
		{
			if (!element.IsVisible)
			{
				// The element is moved off-screen before it is shown, so it first appears outside
				// the view and then slides in over 350 ms.
				element.TranslationX = -1 * pageWidth;
				element.IsVisible = true;
				element.Animate("enterleft", x => element.TranslationX = x, element.TranslationX, 0, 16, 350, Easing.CubicOut);
			}
		}

		protected void EnterRight(VisualElement element, double pageWidth)
		{
			if (!element.IsVisible)
			{
				element.TranslationX = pageWidth;
				element.IsVisible = true;
				// This uses the same "enterleft" handle name as EnterLeft, so checks or aborts by
				// that name cover both.
				element.Animate("enterleft", x => element.TranslationX = x, element.TranslationX, 0, 16, 350, Easing.CubicOut);
			}
		}

		protected void StartPulse(VisualElement element, double scaleEnd = 1.5)
		{
			const string animationName = "loop";

			_isPulseAnimationRunning = true;

			if (element.AnimationIsRunning(animationName))
				element.AbortAnimation(animationName);

			var storyboard = new Animation();

			var scaleStart = 1.0;

			// Of the 2500 ms, the first 30 percent (750 ms) scales from 1 up to scaleEnd and the
			// remaining 1750 ms eases back to 1.
			storyboard.Add(0, 0.30, new Animation(x => element.Scale = x, scaleStart, scaleEnd, Easing.SpringIn));
			storyboard.Add(0.30, 1.0, new Animation(x => element.Scale = x, scaleEnd, scaleStart, Easing.CubicOut));

			const uint length = 2500;

			// The finished callback uses reflection to reset each child's private finished field
			// to false, trying both field names. If neither field exists, nothing is reset.
			element.Animate(animationName, storyboard, 16, length, null, (percent, completed) =>
					{
						foreach (Animation child in storyboard)
						{
							var f = child.GetType().GetTypeInfo().GetDeclaredField("_finishedTriggered") ?? child.GetType().GetTypeInfo().GetDeclaredField("finishedTriggered");
							if (f != null)
								f.SetValue(child, false);
						}
					},
					() => _isPulseAnimationRunning);
		}

		protected void StopPulse(VisualElement element)
		{
			_isPulseAnimationRunning = false;
		}

		protected void StartRotate(VisualElement element, double anchorX, double anchorY, double rotationDuration, double pauseDuration)
		{
			const string animationName = "rotate";

			_isAnimationRunning[element] = true;

			if (element.AnimationIsRunning(animationName))
				element.AbortAnimation(animationName);

			var storyboard = new Animation();

			const int angle = 360;

			// Rotation 1000 and pause 500 give a 1500 ms cycle and a ratio of 2/3: a full turn in
			// 1000 ms, then a 500 ms hold where the 1-to-1 scale changes nothing.
			var timeRatio = rotationDuration / (rotationDuration + pauseDuration);
			storyboard.Add(0, timeRatio, new Animation(x => element.Rotation = x, 0, angle, Easing.Linear));
			storyboard.Add(timeRatio, 1, new Animation(x => element.Scale  = x, 1, 1, Easing.Linear));

			// Anchors are proportions of the element's size, so 0.5 and 0.5 spin it around its
			// centre.
			element.AnchorX = anchorX;
			element.AnchorY = anchorY;

			element.Animate(animationName, storyboard, 16, (uint)(rotationDuration + pauseDuration), null, (percent, completed) =>
					{
						foreach (Animation child in storyboard)
						{
							var f = child.GetType().GetTypeInfo().GetDeclaredField("_finishedTriggered") ?? child.GetType().GetTypeInfo().GetDeclaredField("finishedTriggered");
							if (f != null)
								f.SetValue(child, false);
						}
					},
					() => _isAnimationRunning.ContainsKey(element) && _isAnimationRunning[element]);
		}

		/// <summary>
		/// Only this element's loop ends, after its current turn and pause. An element that was
		/// never rotated gets a false entry.
		/// </summary>
		protected void StopRotate(VisualElement element)
		{
			_isAnimationRunning[element] = false;
		}

	}
}
