/*
 * Models one timed conversation with another user. Update copies a server snapshot of its state,
 * and the message methods keep an in-memory list together with delivered and read markers.
 * AddMessages drops messages already held, then stamps and persists the rest through Storage
 * before listing them and raising MessagesAdded. LoadMessages refills the list from stored history
 * without saving again. Both methods move the message markers only upward and raise change
 * notifications so bound views refresh.
 */
using Newtonsoft.Json;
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

            if (LeftSeconds == 0)
            {
                Close();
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

        public string Id { get; set; }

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
            private set;
        }

        public long LastReadMessageId
        {
            get;
            private set;
        }

        public List<ChatMessage> Messages
        {
            get;
            private set;
        }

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
            if (!object.Equals(message.Id, LastReadMessageId) && message.Id > LastReadMessageId)
            {
                LastReadMessageId = message.Id;
                NotifyPropertyChanged("UnreadMessageCount");
            }
        }

		public override string ToString()
		{
			return StartTimeUtc + " " + IsOpen + " " + UserId;
		}
		#endregion
    }
}
