/*
 * An empty Forms view whose only addition is a settable PageSize.
 */
using Xamarin.Forms;

namespace Seldania
{
	public class AdmobAd : View
	{
		public Size PageSize { get; set; }
	}
}
