/*
 * A text span that draws and measures its characters with a given Typeface object, not one looked
 * up by family name. The family name is only passed to the base span.
 */
using Android.Content;
using Android.Text;
using Android.Text.Style;
using Xamarin.Forms;
using Android.Graphics;

namespace Seldania
{
    public class CustomTypefaceSpan : TypefaceSpan
    {
        private readonly Typeface _typeFace;

        public CustomTypefaceSpan(string fontFamily, Typeface typeFace): base(fontFamily)
        {
            _typeFace = typeFace;
        }

        public override void UpdateDrawState(TextPaint ds)
        {
            // Drawing and measuring apply the same typeface, so the measured width matches what is
            // drawn.
            ApplyCustomTypeFace(ds, _typeFace);
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            ApplyCustomTypeFace(paint, _typeFace);
        }

        private static void ApplyCustomTypeFace(TextPaint paint, Typeface typeFace)
        {
            // The paint's typeface is replaced outright, so bold or italic set by an earlier span
            // is not layered on top.
            paint.SetTypeface(typeFace);
        }
    }
}
