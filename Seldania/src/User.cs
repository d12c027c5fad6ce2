/*
 * The signed-in user as the server's state reports it: its id, account status and photo status.
 * State keeps it, persists it and listens to its changes; the repository keeps users in SQLite,
 * keyed by Id.
 */
using SQLite;

namespace Seldania
{
	public class User : ObservableObject
	{
		[PrimaryKey]
		public string Id { get; set; }

		public string Name { get; set; }

		UserStatus _status;
		public UserStatus Status
		{
			get { return _status; }
			set
			{
				if (_status != value)
				{
					_status = value;
					NotifyPropertyChanged("Status");
				}
			}
		}

		UserPhotoStatus _photoStatus;
		public UserPhotoStatus PhotoStatus
		{
			get { return _photoStatus; }
			set
			{
				if (_photoStatus != value)
				{
					_photoStatus = value;
					NotifyPropertyChanged("PhotoStatus");
				}
			}
		}
	}
}
