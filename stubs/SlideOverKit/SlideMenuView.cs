// Stand-in for the SlideOverKit package (cross-platform part): the view a MenuContainerPage slides
// in as its menu.
using Xamarin.Forms;

namespace SlideOverKit
{
	public class SlideMenuView : ContentView
	{
	}
}
