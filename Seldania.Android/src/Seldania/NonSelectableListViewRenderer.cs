/*
 * Stops the native list behind a NonSelectableListView from highlighting selections. After the
 * base renderer creates the control, it gets a transparent selector and a transparent cache color
 * hint.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(Seldania.NonSelectableListView), typeof(Seldania.NonSelectableListViewRenderer))]
namespace Seldania
{
	public class NonSelectableListViewRenderer : ListViewRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
		{
			base.OnElementChanged(e);
			Control.SetSelector(Android.Resource.Color.Transparent);
			Control.CacheColorHint = Color.Transparent.ToAndroid();
		}
	}
}
