/*
 * Push notification service that starts up, exposes a player id, links or unlinks a user id,
 * clears notifications and requests permission.
 */
using System.ComponentModel;

namespace Seldania
{
	public interface IOneSignal : IInitializable, INotifyPropertyChanged
	{
		void Start();

		string PlayerId { get; }

		string RegisteredUserId { get; }

		void ClearNotifications();

		void RequestNotificationPermission();

		void RegisterUser(string userId);
		void UnregisterUser();
	}
}
