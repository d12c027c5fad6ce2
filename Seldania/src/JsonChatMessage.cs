/*
 * Represents one chat message: its numeric id, owning chat, sender, text, UTC send time and type.
 */
using System;

namespace Seldania
{
    public class JsonChatMessage
    {
        public long Id { get; set; }

        public string ChatId { get; set; }

        public string SenderUserId { get; set; }

        public string Text { get; set; }

        public DateTime SentTimeUtc { get; set; }

        public JsonChatMessageType Type { get; set; }
    }
}
