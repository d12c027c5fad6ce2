/*
 * Registered for every Entry, it removes the native text field's background drawable and padding
 * so entries draw with no native framing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Entry), typeof(Seldania.BorderLessEntryRenderer))]
namespace Seldania
{
	public class BorderLessEntryRenderer : EntryRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
		{
			base.OnElementChanged(e);

			if (Control != null)
			{
				Control.SetBackgroundDrawable(null);
				Control.SetPadding(0, 0, 0, 0);
			}
		}
	}
}
