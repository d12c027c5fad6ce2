// Stand-in for the SlideOverKit package (cross-platform part): a page that holds a slide-out menu,
// shown and hidden by ShowMenu and HideMenu (the menu's IsVisible).
using Xamarin.Forms;

namespace SlideOverKit
{
	public class MenuContainerPage : ContentPage
	{
		SlideMenuView _slideMenu;

		// The menu starts hidden, as it does before the user opens it.
		public SlideMenuView SlideMenu
		{
			get { return _slideMenu; }
			set
			{
				_slideMenu = value;
				if (value != null)
					value.IsVisible = false;
			}
		}

		public void ShowMenu()
		{
			if (SlideMenu != null)
				SlideMenu.IsVisible = true;
		}

		public void HideMenu()
		{
			if (SlideMenu != null)
				SlideMenu.IsVisible = false;
		}
	}
}
