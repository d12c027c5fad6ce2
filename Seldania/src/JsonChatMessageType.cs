/*
 * Kinds of chat message, each stored as its zero-based ordinal by default.
 */
namespace Seldania
{
	public enum JsonChatMessageType
	{
		Text,
		Like,
		Liked
	}
}
