/*
 * Plays the incoming-message, outgoing-message and like sounds asynchronously.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace Seldania
{
	public interface ISound : IInitializable, INotifyPropertyChanged
	{
		Task PlayMessageIncomingAsync();
		Task PlayMessageOutcomingAsync();
		Task PlayLikeAsync();
	}
}
