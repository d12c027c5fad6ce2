/*
 * Full-screen waiting page in the app's primary color, showing a busy white activity indicator.
 */
using Xamarin.Forms;

namespace Seldania
{
	public class WaitingEmptyPage : ContentPage
	{
		public WaitingEmptyPage()
		{
			BackgroundColor = App.PrimaryColor;
			this.AddActivityIndicator(new ActivityModel { IsBusy = true }, Color.White);
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true marks the hardware back press as handled, so it never leaves this
			// page.
			return true;
		}
	}
}
