namespace Seldania
{
	public enum JsonChatEndReason
	{
		Undefined,
		Expired,
		EndedByMe,
		EndedByUser,
		DeletedUser
	}
}
