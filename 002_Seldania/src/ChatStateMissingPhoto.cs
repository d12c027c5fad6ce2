using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania {
	public partial class ChatStateMissingPhoto  : BaseContentView {
	}
}
