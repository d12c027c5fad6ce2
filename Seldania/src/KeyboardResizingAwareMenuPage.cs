/*
 * A menu container page with a public CancelsTouchesInView field, true by default.
 */
using Xamarin.Forms;
using Seldania;

namespace Seldania
{
	public class KeyboardResizingAwareMenuPage : MenuContainerPage
	{
		public bool CancelsTouchesInView = true;
	}
}
