/*
 * Result codes for operations; Success is first, so it is zero and the default.
 */
namespace Seldania
{
	public enum ErrorCode
	{
		Success,
		InvalidEmail,
		InvalidPassword,
		UnverifiedAccount,
		DisabledAccount,
		GenericError,
		SenderIsBlocked,
		RecipientIsBlocked,
		UnreadMessageLimitReached,
		ChatIsEnded,
		InvalidChat,
		InvalidMessage,
		InvalidUser
	}
}
