/*
 * Paints a GradientContentPage's background with a linear gradient behind its children.
 * OnElementChanged copies the page's start and end colors once. DispatchDraw uses them on every
 * draw, filling the canvas before the base call draws the child views on top.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables.Shapes;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Database;

[assembly: ExportRenderer(typeof(Seldania.GradientContentPage), typeof(Seldania.GradientContentPageRenderer))]
namespace Seldania
{
	public class GradientContentPageRenderer : PageRenderer
	{
		Xamarin.Forms.Color _startColor { get; set; }
		Xamarin.Forms.Color _endColor { get; set; }

		protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
		{
			base.OnElementChanged(e);
			// Colors are read only when there is a new element and no old one; otherwise the
			// stored colors stay unchanged.
			if (e.OldElement != null || Element == null)
			{
				return;
			}

			try
			{
				var gradientPage = e.NewElement as GradientContentPage;

				_startColor = gradientPage.StartColor;
				_endColor = gradientPage.EndColor;
			}
			catch (System.Exception ex)
			{
				App.ServiceLocator.Logger.LogException(ex, nameof(GradientContentPageRenderer) + "." + nameof(OnElementChanged));
			}
		}

		protected override void DispatchDraw(Android.Graphics.Canvas canvas)
		{
			// The gradient runs from the top-left corner to a point a quarter across and a third
			// down, and Clamp fills beyond it with the end color. On a 400x900 page that point is
			// (100, 300).
			var gradient = new LinearGradient(0 , 0 , Width / 4, Height / 3, 
				_startColor.ToAndroid() , 
				_endColor.ToAndroid(), 
				Shader.TileMode.Clamp);
			var paint = new Paint()
			{
				Dither = true,
			};
			paint.SetShader(gradient);
			canvas.DrawPaint(paint);
			base.DispatchDraw(canvas);
		}

	}
}
