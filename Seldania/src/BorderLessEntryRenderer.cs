/*
 * Removes an entry's native background and padding, so the text field draws with no underline or
 * inset and sits flush with the layout around it.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Seldania
{
    public class BorderLessEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The default underline is part of the background drawable, so clearing the
                // drawable removes it.
                Control.SetBackgroundDrawable(null);
                Control.SetPadding(0, 0, 0, 0);
            }
        }
    }
}
