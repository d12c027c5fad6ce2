/*
 * Shown to outdated clients; OnAppearing hands the initially hidden body to Enter and refreshes
 * configuration, OnDisappearing hands it to Exit.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
	/// <summary>
	/// Chat state expired.
	/// Will be shown if this client is an old client
	/// </summary>
	public partial class ChatStateExpired : BaseContentView
	{
		public ChatStateExpired ()
		{
			InitializeComponent ();
		}

		public void OnAppearing(Xamarin.Forms.Page page)
		{
			this.Enter(this.body, page.Width);

			// Update configuration
			App.Instance.UpdateConfiguration();
		}

		public void OnDisappearing()
		{
			this.Exit(this.body);
		}

		protected void HandleUpgradeClicked(object sender, System.EventArgs args)
		{
			// System.Uri throws if the configured upgrade URL is null or not absolute.
			Device.OpenUri(new System.Uri(App.ServiceLocator.Configuration.UpgradeAppUrl));
		}
	}

}
