/*
 * An interstitial ad that is initialized from the service locator, is observable, and is shown on
 * demand.
 */
using System.ComponentModel;

namespace Seldania
{
	public interface IAdInterstitial : IInitializable, INotifyPropertyChanged
	{
		void Show();
	}
}
