/*
 * Makes every push and every pop on a navigation page use the same popup_show and popup_hide
 * animations instead of the default fragment transitions.
 */
using Android.Support.V4.App;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace Seldania
{
    public class AnimationNavigationRenderer : NavigationPageRenderer
    {
        protected override void SetupPageTransition(FragmentTransaction transaction, bool isPush)
        {
            if (isPush)
            {
                // The zeros leave the exit and pop-enter slots with no animation, so only the
                // incoming page on push and the outgoing page on pop animate.
                transaction.SetCustomAnimations(Resource.Animation.popup_show, 0, 0, Resource.Animation.popup_hide);
            }
            else
            {
                // A pop runs as a fresh transaction: the revealed page enters with no animation
                // and the leaving page exits with popup_hide.
                transaction.SetCustomAnimations(0, Resource.Animation.popup_hide, 0, 0);
            }
        }
    }
}
