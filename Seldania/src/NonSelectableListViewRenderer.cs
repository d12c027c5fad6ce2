/*
 * Shows a list view with a transparent selector, so tapped rows get no highlight. It also tells
 * the NonSelectableListView element each time the native list has drawn.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Widget;

namespace Seldania
{
    public class NonSelectableListViewRenderer : ListViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);
             
            Control.SetSelector(Android.Resource.Color.Transparent);
            // A transparent cache colour hint stops rows from being painted with a solid colour
            // while scrolling.
            Control.CacheColorHint = Xamarin.Forms.Color.Transparent.ToAndroid();
        }

        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            // The element is told only after base drawing ends, so OnDrawn runs once the list is
            // on screen.
            base.OnDraw(canvas);

            (Element as NonSelectableListView).OnDrawn();
        }
    }
}
