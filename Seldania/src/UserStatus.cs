/*
 * Account and matching states; Idle is first and therefore the default.
 */
namespace Seldania
{
	public enum UserStatus
	{
		Idle,
		MatchRequested,
		Matching,
		Disabled,
		Deleted
	}
}
