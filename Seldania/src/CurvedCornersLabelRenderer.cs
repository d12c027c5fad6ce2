/*
 * Gives a CurvedCornersLabel a rounded, filled background and padding. The corner radius and all
 * four padding values are given in density-independent units. They go through dp2px, which scales
 * by the display density and rounds to whole pixels.
 */
using System;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Content;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Text.Style;
using Android.Text;

namespace Seldania
{
    public class CurvedCornersLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            var view = (CurvedCornersLabel)Element;
            // With no element there is no colour, radius or padding to read, so nothing is styled.
            if (view == null)
                return;

            var shape = new GradientDrawable();
            shape.SetShape(ShapeType.Rectangle);
            shape.SetColor(view.CurvedBackgroundColor.ToAndroid());
            // The 4-pixel stroke uses the fill colour, so no separate border line shows.
            shape.SetStroke(4, view.CurvedBackgroundColor.ToAndroid());
            shape.SetCornerRadius(dp2px(Context, view.CurvedCornerRadius));
            Control.SetBackground(shape);
            Control.SetPadding(dp2px(Context, view.Padding.Left), dp2px(Context, view.Padding.Top), dp2px(Context, view.Padding.Right), dp2px(Context, view.Padding.Bottom));
        }

        public static int dp2px(Context context, double dp)
        {
            var metrics = context.Resources.DisplayMetrics;
            // At density 2.0, 7.3 dp becomes 14.6 and rounds to 15 pixels.
            return (int)Math.Round(dp * metrics.Density);
        }

        public static float DpToPixels(Context context, float valueInDp)
        {
            var metrics = context.Resources.DisplayMetrics;
            // Unlike dp2px, this returns an unrounded float.
            return TypedValue.ApplyDimension(ComplexUnitType.Dip, valueInDp, metrics);
        }
    }
}
