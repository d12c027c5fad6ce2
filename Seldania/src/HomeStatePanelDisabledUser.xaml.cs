/*
 * Panel that shows the blocked-account title and fills the configured support URL into the
 * placeholder of the blocked-account message.
 */
using Xamarin.Forms;

namespace Seldania
{
	public partial class HomeStatePanelDisabledUser : BaseContentView
	{
		public HomeStatePanelDisabledUser()
		{
			InitializeComponent();

			this._title.Text = AppResources.AccountBlockedTitle;
			this._message.Text = string.Format(AppResources.AccountBlockedMessage, Configuration.SupportUrl);
		}
	}
}
