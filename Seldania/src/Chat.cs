/*
 * Models one timed conversation with another user. Update copies a server snapshot of its state,
 * and the message methods keep an in-memory list together with delivered and read markers.
 * AddMessages drops messages already held, then stamps and persists the rest through Storage
 * before listing them and raising MessagesAdded. LoadMessages refills the list from stored history
 * without saving again. Both methods move the message markers only upward and raise change
 * notifications so bound views refresh. As a chat of the repository (a row of SQLite, keyed by
 * Id), it also carries its owner, its last activity and its unread count, which OnChatMessage and
 * MarkAllMessagesRead keep.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;

namespace Seldania
{
    public class Chat : ObservableObject
    {
        #region Constructors

        public Chat(string id)
        {
            Id = id;
            Messages = new List<ChatMessage>();
        }

        /// <summary>
        /// For SQLite, which makes the chats it reads with it, and then sets each column.
        /// </summary>
        public Chat() : this(null)
        {
        }

        /// <summary>
        /// A chat of the repository: one of the owner's chats as the server lists it. Until a
        /// message comes, its last activity is its start.
        /// </summary>
        public Chat(string ownerUserId, JsonChat json) : this(json.Id)
        {
            OwnerUserId = ownerUserId;
            Update(json);
            LastMessageDateUtc = StartTimeUtc;
        }

        #endregion

        #region Update

        /// <summary>
        /// Overwrites every field from the snapshot, then closes the chat when the server reports
        /// zero seconds left, even if the snapshot said IsOpen.
        /// </summary>
        public void Update(JsonChat json)
        {
            IsOpen = json.IsOpen;
            UserId = json.UserId;
            UserName = json.UserName;
            StartTimeUtc = json.StartTimeUtc;
            EndTimeUtc = json.EndTimeUtc;
            IsMeRevealed = json.IsRevealedMe;
            IsUserRevealed = json.IsRevealedUser;

            LeftSeconds = json.LeftSeconds;
            ConsecutiveSentMessageCount = json.ConsecutiveMessageCount;

            IsNextEnabled = json.IsNextEnabled;
            IsLikeEnabled = json.IsLikeEnabled;

            EndReason = json.EndReason;
            BlockedByMe = json.BlockedByMe;
            BlockedByUser = json.BlockedByUser;
            IsUserDeleted = json.IsUserDeleted;
            UserPremiumEndDate = json.UserPremiumEndDate;

            if (LeftSeconds == 0)
            {
                Close();
            }
        }

        /// <summary>
        /// Takes the state of another copy of this chat (the repository's copy takes a newer
        /// one); the message markers and the last activity only move forward.
        /// </summary>
        public void Update(Chat chat)
        {
            if (chat == null || ReferenceEquals(chat, this))
            {
                return;
            }

            OwnerUserId = chat.OwnerUserId ?? OwnerUserId;
            IsOpen = chat.IsOpen;
            UserId = chat.UserId;
            UserName = chat.UserName;
            StartTimeUtc = chat.StartTimeUtc;
            EndTimeUtc = chat.EndTimeUtc;
            IsMeRevealed = chat.IsMeRevealed;
            IsUserRevealed = chat.IsUserRevealed;
            LeftSeconds = chat.LeftSeconds;
            ConsecutiveSentMessageCount = chat.ConsecutiveSentMessageCount;
            IsNextEnabled = chat.IsNextEnabled;
            IsLikeEnabled = chat.IsLikeEnabled;
            EndReason = chat.EndReason;
            BlockedByMe = chat.BlockedByMe;
            BlockedByUser = chat.BlockedByUser;
            IsUserDeleted = chat.IsUserDeleted;
            UserPremiumEndDate = chat.UserPremiumEndDate;
            UnreadMessageCount = chat.UnreadMessageCount;
            LegacyMessagesImported = LegacyMessagesImported || chat.LegacyMessagesImported;
            LastDeliveredMessageId = Math.Max(LastDeliveredMessageId, chat.LastDeliveredMessageId);
            LastReadMessageId = Math.Max(LastReadMessageId, chat.LastReadMessageId);
            if (chat.LastMessageDateUtc > LastMessageDateUtc)
            {
                LastMessageDateUtc = chat.LastMessageDateUtc;
            }
        }

        public void Close()
        {
            IsOpen = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Worked out from EndTimeUtc against the current UTC clock, independently of IsOpen and
        /// LeftSeconds. An end time 5 seconds ago gives -5 and so true; an end time of exactly now
        /// also counts as expired.
        /// </summary>
        public bool IsExpired
        {
            get
            {
                var remainingTime = EndTimeUtc - DateTime.UtcNow;
                return remainingTime.TotalSeconds <= 0;
            }
        }

        /// <summary>
        /// Closed, or past its end time.
        /// </summary>
        public bool IsEnded
        {
            get { return !IsOpen || IsExpired; }
        }

        [PrimaryKey]
        public string Id { get; set; }

        /// <summary>
        /// The user whose chat this is: the repository keeps the chats of every user who signed
        /// in on the device.
        /// </summary>
        public string OwnerUserId { get; set; }

        public bool IsOpen { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public DateTime StartTimeUtc { get; set; }

        public DateTime EndTimeUtc { get; set; }

        public int LeftSeconds { get; set; }

        bool _IsNextEnabled;
        public bool IsNextEnabled
        {
            get
            {
                return _IsNextEnabled;
            }
            set
            {
                if (!object.Equals(_IsNextEnabled, value))
                {
                    _IsNextEnabled = value;
                    NotifyPropertyChanged("IsNextEnabled");
                }
            }
        }

        bool _IsLikeEnabled;
        public bool IsLikeEnabled
        {
            get
            {
                return _IsLikeEnabled;
            }
            set
            {
                if (!object.Equals(_IsLikeEnabled, value))
                {
                    _IsLikeEnabled = value;
                    NotifyPropertyChanged("IsLikeEnabled");
                }
            }
        }

        bool _isMeRevealed;
        /// <summary>
        /// Always notifies, even when the value is unchanged, and also raises IsRevealed, because
        /// that value is derived from both reveal flags.
        /// </summary>
        public bool IsMeRevealed {
            get
            {
                return _isMeRevealed;
            }
            set
            {
                _isMeRevealed = value;
                NotifyPropertyChanged("IsMeRevealed");
                NotifyPropertyChanged("IsRevealed");
            }
        }

        bool _isUserRevealed;
        public bool IsUserRevealed {
            get
            {
                return _isUserRevealed;
            }
            set
            {
                _isUserRevealed = value;
                NotifyPropertyChanged("IsUserRevealed");
                NotifyPropertyChanged("IsRevealed");
            }
        }

        public bool IsRevealed
        {
            get
            {
                return IsMeRevealed && IsUserRevealed;
            }
        }

        public int ConsecutiveSentMessageCount
        {
            get;
            private set;
        }

        public long LastDeliveredMessageId
        {
            get;
            set;
        }

        public long LastReadMessageId
        {
            get;
            private set;
        }

        [Ignore]
        public List<ChatMessage> Messages
        {
            get;
            private set;
        }

        /// <summary>
        /// How the chat ended, as the server tells it (Undefined while it has not).
        /// </summary>
        public JsonChatEndReason EndReason { get; set; }

        public bool BlockedByMe { get; set; }

        public bool BlockedByUser { get; set; }

        public bool IsUserDeleted { get; set; }

        /// <summary>
        /// Until when the other user is premium (null: not premium).
        /// </summary>
        public DateTime? UserPremiumEndDate { get; set; }

        public bool IsPremium
        {
            get { return UserPremiumEndDate.HasValue && UserPremiumEndDate.Value > DateTime.UtcNow; }
        }

        DateTime _lastMessageDateUtc;
        /// <summary>
        /// When the newest message of the chat came (the chat list is sorted by it).
        /// </summary>
        public DateTime LastMessageDateUtc
        {
            get { return _lastMessageDateUtc; }
            set
            {
                if (_lastMessageDateUtc != value)
                {
                    _lastMessageDateUtc = value;
                    NotifyPropertyChanged("LastMessageDateUtc");
                }
            }
        }

        int _unreadMessageCount;
        /// <summary>
        /// The messages from the other user that came since the chat was last read
        /// (OnChatMessage counts them, MarkAllMessagesRead clears them).
        /// </summary>
        public int UnreadMessageCount
        {
            get { return _unreadMessageCount; }
            set
            {
                if (_unreadMessageCount != value)
                {
                    _unreadMessageCount = value;
                    NotifyPropertyChanged("UnreadMessageCount");
                }
            }
        }

        /// <summary>
        /// The repository's copy differs from the stored one.
        /// </summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// The messages this device stored for the chat before SQLite (IStorage) were copied over.
        /// </summary>
        public bool LegacyMessagesImported { get; set; }

        /// <summary>
        /// Under the Json.NET ShouldSerialize convention, this keeps the message list out of the
        /// chat's serialized form; messages are saved separately through Storage in AddMessages.
        /// </summary>
        public bool ShouldSerializeMessages()
        {
            return false;
        }

        #endregion

        #region MessagesAdded

        public event EventHandler<MessagesAddedEventArgs> MessagesAdded;

        public void AddMessages(List<ChatMessage> messages, bool saveLastDeliveredMessageId = true)
        {
			if(messages == null || messages.Count == 0)
			{
				return;
			}

            var addedMessages = new List<ChatMessage>();
            foreach (var message in messages)
            {
                if(message != null)
                {
                    // Contains relies on ChatMessage.Equals, so a message with the same ChatId,
                    // Type and Id as one already held is skipped.
                    if (!Messages.Contains(message))
                    {
                        // The sent time is overwritten with the arrival time before saving, so it
                        // records when this device received the message.
                        message.SentTimeUtc = DateTime.UtcNow;
                        addedMessages.Add(message);
                    }
                }
            }

			if (addedMessages.Count == 0)
			{
				return;
			}

            // Persisted before being added in memory; this step needs
            // App.ServiceLocator.State.User to be set.
            App.ServiceLocator.Storage.SaveChatMessages(App.ServiceLocator.State.User.Id, addedMessages);

			foreach (var message in addedMessages)
			{
				// Passing false adds the messages without moving the delivered marker. Otherwise
				// the marker tracks the highest id seen: ids 4 and 9 on a marker of 6 leave it at
				// 9.
				if(saveLastDeliveredMessageId)
				{
					LastDeliveredMessageId = Math.Max(LastDeliveredMessageId, message.Id);
				}

                // Only incoming messages and likes advance the read marker; other types are listed
                // but mark nothing as read.
                if (message.Type == ChatMessageType.Incoming || message.Type == ChatMessageType.Like)
                {
                    ReadMessage(message);
                }

				Messages.Add(message);
			}

			if (MessagesAdded != null)
			{
				MessagesAdded(this, new MessagesAddedEventArgs { Messages = addedMessages });
			}

			NotifyPropertyChanged("ConsecutiveSentMessageCount");
            NotifyPropertyChanged("UnreadMessageCount");
        }

        /// <summary>
        /// Restores history. Unlike AddMessages, it does no duplicate check, keeps the stored sent
        /// times, saves nothing, raises no MessagesAdded and marks every message read whatever its
        /// type.
        /// </summary>
        public void LoadMessages(IEnumerable<ChatMessage> messages)
        {
            foreach (var message in messages)
            {
                if (message != null)
                {
                    LastDeliveredMessageId = Math.Max(LastDeliveredMessageId, message.Id);
                    Messages.Add(message);
                    ReadMessage(message);
                }
            }

            NotifyPropertyChanged("LastMessageId");
            NotifyPropertyChanged("UnreadMessageCount");
        }

        public void ReadMessage(ChatMessage message)
        {
            if (message == null)
            {
                return;
            }

            // The marker only moves forward: with LastReadMessageId at 7, a message with id 5
            // changes nothing, while one with id 9 sets it to 9 and notifies.
            if (message.Id > LastReadMessageId)
            {
                LastReadMessageId = message.Id;
                NotifyPropertyChanged("UnreadMessageCount");
            }
        }

        /// <summary>
        /// A message of the chat came, already stored: the chat's last activity moves to it, and
        /// one from the other user is unread.
        /// </summary>
        public void OnChatMessage(ChatMessage message)
        {
            if (message == null)
            {
                return;
            }

            var time = message.ReceivedTimeUtc != default(DateTime) ? message.ReceivedTimeUtc : message.SentTimeUtc;
            if (time > LastMessageDateUtc)
            {
                LastMessageDateUtc = time;
            }

            if (message.Type == ChatMessageType.Incoming)
            {
                UnreadMessageCount++;
            }

            IsDirty = true;
        }

        /// <summary>
        /// The user has read the chat: the read marker moves to the last delivered message.
        /// </summary>
        public void MarkAllMessagesRead()
        {
            if (LastDeliveredMessageId > LastReadMessageId)
            {
                LastReadMessageId = LastDeliveredMessageId;
            }
            UnreadMessageCount = 0;
        }

		public override string ToString()
		{
			return StartTimeUtc + " " + IsOpen + " " + UserId;
		}
		#endregion
    }
}
