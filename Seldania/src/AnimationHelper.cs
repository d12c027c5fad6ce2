/*
 * Slides Xamarin.Forms elements horizontally in and out of view and runs looping rotate and pulse
 * animations on them. Enter methods place the element one pageWidth off-screen, make it visible
 * and animate TranslationX to 0. Exit methods animate it off-screen, then hide it and reset
 * TranslationX to 0, so the next enter starts from a known position. The looping animations keep a
 * per-element flag: Start sets it true, the repeat callback replays the cycle while it stays true,
 * and Stop clears it. If Animate throws, each method jumps to the end state without animating.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reflection;
using Xamarin.Forms;

namespace Seldania {
    public class AnimationHelper {
        /// <summary>
        /// With showAnimation false the element is shown at once; otherwise an already visible
        /// element is left alone. Being async void, the method returns to its caller at the await,
        /// so callers cannot wait for the slide to finish.
        /// </summary>
        public async void Enter(VisualElement element, double pageWidth, bool showAnimation = true, int delayMilliseconds = 500) {
            if (!showAnimation) {
                element.IsVisible = true;
                return;
            }
            if (element.IsVisible) {
                return;
            }
            await Task.Delay(delayMilliseconds);
            // TranslationX is set before IsVisible so the element first appears off-screen at the
            // right edge instead of flashing at its resting position.
            element.TranslationX = pageWidth;
            element.IsVisible = true;
            try {
                // The animation starts from the current TranslationX, which is pageWidth from the
                // step above. It runs 500 ms at 16 ms per frame with SpringOut easing.
                element.Animate("enter", new Animation(x => element.TranslationX = x, element.TranslationX, 0, Easing.SpringOut), 16, 500);
            }
            catch {
                // If the animation cannot start, the element is left visible at its resting
                // position.
                element.TranslationX = 0;
            }
        }
        /// <summary>
        /// Hides immediately, with no animation.
        /// </summary>
        public void Exit(VisualElement element, bool skipAnimation = false) {
            element.IsVisible = false;
        }
        public void ExitLeft(VisualElement element, double pageWidth) {
            try {
                // The lambda sits in Animate's repeat position. It runs when the 500 ms cycle
                // ends, hides the element and restores TranslationX to 0, and its false result
                // stops the animation repeating.
                element.Animate("exitleft", new Animation(x => element.TranslationX = x, element.TranslationX, -1 * pageWidth, Easing.SinOut), 16, 500,
                    null, null, () => {
                        element.IsVisible = false;
                        element.TranslationX = 0;
                        return false;
                    });
            }
            catch {
                element.IsVisible = false;
                element.TranslationX = 0;
            }
        }
        public void Hide(VisualElement element, double pageWidth) {
            element.IsVisible = false;
        }
        public void ExitRight(VisualElement element, double pageWidth) {
            // Unlike ExitLeft, an element that is already hidden is not animated.
            if (!element.IsVisible) {
                return;
            }
            try {
                element.Animate("exitright", new Animation(x => element.TranslationX = x, element.TranslationX, pageWidth, Easing.SpringOut), 16, 500,
                    null, null, () => {
                        element.IsVisible = false;
                        element.TranslationX = 0;
                        return false;
                    });
            }
            catch {
                element.IsVisible = false;
                element.TranslationX = 0;
            }
        }
        /// <summary>
        /// Visible elements are skipped so a second call does not restart a slide already in
        /// progress. The slide runs from -pageWidth to 0 over 350 ms.
        /// </summary>
        public void EnterLeft(VisualElement element, double pageWidth) {
            if (element.IsVisible) {
                return;
            }
            element.TranslationX = -1 * pageWidth;
            element.IsVisible = true;
            try {
                element.Animate("enterleft", new Animation(x => element.TranslationX = x, element.TranslationX, 0,
                    Easing.CubicOut), 16, 350);
            }
            catch {
                element.TranslationX = 0;
            }
        }
        public void EnterRight(VisualElement element, double pageWidth) {
            if (element.IsVisible) {
                return;
            }
            // This mirrors EnterLeft, but the element starts one pageWidth to the right.
            element.TranslationX = pageWidth;
            element.IsVisible = true;
            try {
                element.Animate("enterleft", new Animation(x => element.TranslationX = x, element.TranslationX, 0,
                    Easing.CubicOut), 16, 350);
            }
            catch {
                element.TranslationX = 0;
            }
        }
        /// <summary>
        /// Read by StartRotate's repeat callback, set true by StartRotate and false by StopRotate.
        /// No code here removes entries.
        /// </summary>
        Dictionary<VisualElement, bool> _isAnimationRunning = new Dictionary<VisualElement, bool>();

        public void StartRotate(VisualElement element, double anchorX, double anchorY, double rotationDuration, double pauseDuration) {
            String animationName = "rotate"; // unique name for rotation
            // Any running rotate loop on this element is aborted, so a restart never leaves two
            // loops driving Rotation.
            _isAnimationRunning[element] = true;
            if (element.AnimationIsRunning(animationName)) {
                element.AbortAnimation(animationName);
            }

            var storyboard = new Animation();
            // Example: rotationDuration 1000 and pauseDuration 500 give a percent of about 0.667.
            // The turn fills the first two-thirds of a 1500 ms cycle, and the last third is a
            // pause.
            var percent = rotationDuration / (rotationDuration + pauseDuration);
            storyboard.Add(0, percent, new Animation(x => element.Rotation = x, 0, 360, Easing.Linear));
            // Scaling from 1 to 1 changes nothing visible; it fills the rest of the timeline so
            // the pause takes real time.
            storyboard.Add(percent, 1, new Animation(x => element.Scale = x, 1, 1, Easing.Linear));

            // The anchors set the pivot of the rotation as a fraction of the element's size.
            element.AnchorX = anchorX;
            element.AnchorY = anchorY;
            try {
                // The length is cast to uint, dropping any fractional milliseconds of the combined
                // duration.
                element.Animate(
                    name: animationName,
                    animation: storyboard,
                    rate: 16,
                    length: (uint)(rotationDuration + pauseDuration),
                    finished: (f, a) => {
                        // Both the underscored and plain field names are tried. If neither exists
                        // the sub-animation is left as is.
                        foreach (Animation subAnimation in storyboard) {
                            // use reflection to reset the _finishedTriggered field in animation object
                            FieldInfo field =
                                subAnimation.GetType()
                                    .GetTypeInfo()
                                    .GetDeclaredField("_finishedTriggered") ??
                                subAnimation.GetType()
                                    .GetTypeInfo()
                                    .GetDeclaredField("finishedTriggered");

                            // reset the _finishedTriggered field to false so the next animation
                            // cycle executes the Finished function, if any, too
                            if (field != null) {
                                field.SetValue(subAnimation, false);
                            }
                        }
                    },
                    repeat: () => {
                        // The loop keeps cycling while the flag is true. After StopRotate the
                        // current cycle completes and the loop ends.
                        return _isAnimationRunning.ContainsKey(element) && _isAnimationRunning[element];
                    });
            }
            catch {
                // If the animation cannot start, rotation and scale are put back to their neutral
                // values.
                element.Rotation = 0;
                element.Scale = 1;
            }
        }

        /// <summary>
        /// Nothing is aborted here; the loop stops at the end of its current cycle.
        /// </summary>
        public void StopRotate(VisualElement element) {
            _isAnimationRunning[element] = false;
        }

        /// <summary>
        /// These flags are separate from the rotate flags, so one element can pulse and rotate at
        /// the same time.
        /// </summary>
        Dictionary<VisualElement, bool> _isPulseAnimationRunning = new Dictionary<VisualElement, bool>();

        public void StartPulse(VisualElement element, double scaleEnd = 1.5, uint length = 2500) {
            String animationName = "loop"; // unique name for pulse
            _isPulseAnimationRunning[element] = true;
            if (element.AnimationIsRunning(animationName)) {
                element.AbortAnimation(animationName);
            }

            var storyboard = new Animation();
            // scale element in and out - spring in, cubic out
            var scaleStart = 1;
            // Example with the defaults: the first 750 ms of a 2500 ms cycle grow the scale from 1
            // to 1.5. The remaining 1750 ms shrink it back to 1.
            storyboard.Add(0, 0.3, new Animation(x => element.Scale = x, scaleStart, scaleEnd, Easing.SpringIn));
            storyboard.Add(0.3, 1, new Animation(x => element.Scale = x, scaleEnd, scaleStart, Easing.CubicOut));

            try {
                element.Animate(
                    name: animationName,
                    animation: storyboard,
                    rate: 16,
                    length: length,
                    finished: (f, a) => {
                        foreach (Animation subAnimation in storyboard) {
                            // use reflection to reset the _finishedTriggered field in animation object
                            FieldInfo field =
                                subAnimation.GetType()
                                    .GetTypeInfo()
                                    .GetDeclaredField("_finishedTriggered") ??
                                subAnimation.GetType()
                                    .GetTypeInfo()
                                    .GetDeclaredField("finishedTriggered");

                            // reset the _finishedTriggered field to false so the next animation
                            // cycle executes the Finished function, if any, too
                            if (field != null) {
                                field.SetValue(subAnimation, false);
                            }
                        }
                    },
                    repeat: () => { return _isPulseAnimationRunning.ContainsKey(element) && _isPulseAnimationRunning[element]; });
            }
            catch {
                element.Scale = 1;
            }
        }

        /// <summary>
        /// Like StopRotate, this lets the current pulse cycle finish rather than aborting it.
        /// </summary>
        public void StopPulse(VisualElement element) {
            _isPulseAnimationRunning[element] = false;
        }
    }
}
