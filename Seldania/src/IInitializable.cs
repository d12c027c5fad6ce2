/*
 * Marks services that receive their IServiceLocator through Init and raise property changes.
 */
using System.ComponentModel;

namespace Seldania
{
	public interface IInitializable : INotifyPropertyChanged
	{
		void Init(IServiceLocator serviceLocator);
	}
}
