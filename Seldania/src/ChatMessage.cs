/*
 * A single chat message whose identity is its ChatId, Type and Id, so the same id can appear once
 * per type within a chat. The send time plays no part in equality, but it is what CompareTo orders
 * by.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace Seldania
{
    public class ChatMessage
    {
        public String ChatId { get; set; }

        public Int64 Id { get; set; }

        public ChatMessageType Type { get; set; }

        public String Text { get; set; }

        /// <summary>
        /// SQLite stores no array: it keeps the first two arguments as Arg1 and Arg2.
        /// </summary>
        [Ignore]
        public String[] Args { get; set; }

        /// <summary>
        /// Args[0] and Args[1] (null when missing); setting one grows Args as needed. Json.NET
        /// keeps Args alone.
        /// </summary>
        [JsonIgnore]
        public String Arg1
        {
            get { return GetArg(0); }
            set { SetArg(0, value); }
        }

        [JsonIgnore]
        public String Arg2
        {
            get { return GetArg(1); }
            set { SetArg(1, value); }
        }

        String GetArg(int index)
        {
            return Args != null && Args.Length > index ? Args[index] : null;
        }

        void SetArg(int index, String value)
        {
            var args = Args ?? new String[0];
            if (args.Length <= index)
            {
                if (value == null)
                {
                    return;
                }
                Array.Resize(ref args, index + 1);
            }
            args[index] = value;
            Args = args;
        }

        /// <summary>
        /// When this device received the message (kept in SQLite; the message files of IStorage
        /// keep their form).
        /// </summary>
        [JsonIgnore]
        public DateTime ReceivedTimeUtc { get; set; }

        public bool IsIncoming
        {
            get
            {
                return Type == ChatMessageType.Incoming;
            }
        }

        /// <summary>
        /// IsIncoming and SentTime are derived values, so these ShouldSerialize methods keep them
        /// out of Json.NET output.
        /// </summary>
        public bool ShouldSerializeIsIncoming()
        {
            return false;
        }

        public DateTime SentTimeUtc { get; set; }

        public DateTime SentTime
        {
            get
            {
                return SentTimeUtc.ToLocalTime();
            }
        }

        public bool ShouldSerializeSentTime()
        {
            return false;
        }

		public int CompareTo(object obj)
		{
            var message = obj as ChatMessage;
			if(message != null)
			{
				return SentTimeUtc.CompareTo(message.SentTimeUtc);
			}

			// A null or non-message argument sorts before this message.
			return 1;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			var other = (ChatMessage)obj;
			return Equals(ChatId, other.ChatId) && Equals(Type, other.Type) && Equals(Id, other.Id);
		}

		public override int GetHashCode()
		{
			return Type.GetHashCode() ^ Id.GetHashCode() ^ ChatId.GetHashCode();
		}

		public override string ToString()
		{
			return "" + Type + " " + SentTimeUtc.ToString(" HH:mm ") + Text;
		}
    }
}
