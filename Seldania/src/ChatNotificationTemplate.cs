/*
 * List cell that shows a chat notification as centred, formatted text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania {
	public partial class ChatNotificationTemplate : ViewCell {
		public ChatNotificationTemplate ()
		{
			// Loads the markup layout, whose label converts the cell's whole bound item.
			InitializeComponent ();
		}
	}
}
