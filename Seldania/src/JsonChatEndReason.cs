namespace Seldania
{
	public enum JsonChatEndReason
	{
		Undefined,
		Expired,
		EndedByMe,
		EndedByUser,
		DeletedUser,
		// The client's own: a chat whose EndReason is Undefined ended through a block.
		BlockedByMe,
		BlockedByUser
	}
}
