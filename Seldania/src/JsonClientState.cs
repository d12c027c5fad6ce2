/*
 * Pairs a user id with per-chat states, each naming a chat and its last delivered message id.
 */
namespace Seldania
{
    public class JsonClientState
    {
        public string UserId { get; set; }

        public JsonClientChatState[] ChatStates { get; set; }
    }

    public class JsonClientChatState
    {
        public string ChatId;

        public long LastDeliveredMessageId;
    }
}
