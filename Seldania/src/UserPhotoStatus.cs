/*
 * Photo review states; Missing is first and therefore the default.
 */
namespace Seldania
{
	public enum UserPhotoStatus
	{
		Missing,
		PendingApproval,
		Approved,
		NotApproved
	}
}
