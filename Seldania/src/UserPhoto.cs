/*
 * A user's photos as the device keeps them (a row of SQLite, keyed by the user's id): the photo
 * and its small copy, each as the server sends a photo (base64 of the picture).
 */
using SQLite;

namespace Seldania
{
	public class UserPhoto
	{
		[PrimaryKey]
		public string UserId { get; set; }

		public string Photo { get; set; }

		public string SmallPhoto { get; set; }
	}
}
