/*
 * Pairs a user id with that user's photo value.
 */
namespace Seldania
{
	public class JsonUserPhoto
	{
		public string UserId { get; set; }
		public string Photo { get; set; }
	}
}
