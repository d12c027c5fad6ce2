/*
 * Loads the page's visual tree at runtime from its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
	public partial class UserPage : ContentPage
	{
		private void InitializeComponent()
		{
			__InitComponentRuntime();
		}

		private void __InitComponentRuntime()
		{
			Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(UserPage));
		}
	}
}
