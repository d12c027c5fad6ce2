/*
 * Appearing runs the base handler, slides the hidden XAML body in across the page width, then
 * refreshes configuration; disappearing runs the base handler, then slides it out.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania {
	public partial class HomeStatePanelExpired : BaseContentView {
		
		public HomeStatePanelExpired ()
		{
			InitializeComponent ();
		}

		public override void OnAppearing(Page page, bool animated) {
			base.OnAppearing (page, animated);
			Animations.Enter (body, page.Width, animated, 500);
			(Application.Current as App).UpdateConfiguration();
		}

		public override void OnDisappearing(bool animated) {
			base.OnDisappearing (animated);
			Animations.Exit (body, animated);
		}

		protected void HandleUpgradeClicked(object sender, EventArgs args) {
			// new Uri throws if the configured link is null or not an absolute URI.
			Device.OpenUri(new Uri(Configuration.UpgradeAppUrl));
		}
	}
}
