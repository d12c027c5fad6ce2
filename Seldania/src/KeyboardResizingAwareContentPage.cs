/*
 * A content page with a public CancelsTouchesInView flag that starts true.
 */
using Xamarin.Forms;

namespace Seldania
{
    public class KeyboardResizingAwareContentPage : ContentPage
    {
        public bool CancelsTouchesInView = true; //default is true;
    }
}
