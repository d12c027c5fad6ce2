using Xamarin.Forms;
using Newtonsoft.Json;
using PCLCrypto;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

using static PCLCrypto.WinRTCrypto;
using XamForms = Xamarin.Forms.Forms;

namespace Seldania
{
	public partial class SettingsPage : BaseContentPage
	{
	}
}
