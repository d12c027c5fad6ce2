/*
 * Builds the message list shown for a chat and records incoming messages, passing each newly
 * stored one to subscribers. GetChatMessages reads stored messages from Data. On a first full load
 * with nothing stored it imports the legacy messages from Storage. It then adds a start entry,
 * which it persists, and an end entry, which it does not persist. AddMessages stamps, stores and
 * counts each incoming message, updates its chat in Repository and notifies subscribers. State is
 * told once per batch if unread counts moved. Subscriptions live in one list, guarded by a lock on
 * that list.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Xamarin.Forms;

namespace Seldania
{	
	public class ChatMessageManager : IChatMessageManager
	{
		/// <summary>
		/// Pairs a subscriber object with its callback; the object is matched by reference when
		/// replacing or removing.
		/// </summary>
		private class Subscription
		{
			public Subscription(object subscriber, Action<IEnumerable<ChatMessage>> callback)
			{
				Subscriber = subscriber;
				Callback = callback;
			}

			public object Subscriber { get; set; }

			public Action<IEnumerable<ChatMessage>> Callback { get; set; }
		}
		List<Subscription> _subscriptions;

		/// <summary>
		/// These properties call DependencyService on every access, so nothing is cached between
		/// calls.
		/// </summary>
		protected IState State => DependencyService.Get<IState>();

		protected IRepository Repository => DependencyService.Get<IRepository>();

		protected IData Data => DependencyService.Get<IData>();

		protected global::IStorage Storage => DependencyService.Get<global::IStorage>();

		protected ILogger Logger => DependencyService.Get<ILogger>();

		public ChatMessageManager()
		{
			_subscriptions = new List<Subscription>();
		}

		public IEnumerable<ChatMessage> GetChatMessages(string chatId, DateTime? fromTime = null)
		{
			// A null id returns an empty array without touching the repository.
			if (chatId == null)
			{
				return new ChatMessage[]{};
			}

			var chat = Repository.Chats.Get(chatId);
			if (chat == null)
			{
				return new ChatMessage[]{};
			}

			// A null fromTime becomes DateTime.MinValue, so all stored messages are read; the list
			// is materialized because entries are added to it below.
			var messages = Data.GetChatMessages(chatId, fromTime ?? DateTime.MinValue)
			                   .ToList();

			// The legacy import runs only on a full load (no fromTime), with no stored messages
			// and the chat's import flag unset.
			if (!fromTime.HasValue && !messages.Any() && !chat.LegacyMessagesImported)
			{
				try
				{
					var oldMessages = Storage.LoadChatMessages(chat, State.User);	
					foreach(var legacyMessage in oldMessages)
					{
						var message = new ChatMessage() { Id = legacyMessage.Id,
																Type = legacyMessage.Type,
																ChatId = legacyMessage.ChatId,
																ReceivedTimeUtc = new DateTime(legacyMessage.SentTimeUtc.Ticks, DateTimeKind.Utc),
																SentTimeUtc = new DateTime(legacyMessage.SentTimeUtc.Ticks, DateTimeKind.Utc),
																Text = legacyMessage.Text
						};
						// With null Args the null-conditional gives a null length, the comparison
						// is false, and Arg1/Arg2 stay unset.
						if (legacyMessage.Args?.Length > 0)
							message.Arg1 = legacyMessage.Args[0];
						if (legacyMessage.Args?.Length > 1)
							message.Arg2 = legacyMessage.Args[1];
							
						messages.Add(message);

						Data.InsertOrIgnoreChatMessage(message);

						chat.LastDeliveredMessageId = Math.Max(chat.LastDeliveredMessageId, legacyMessage.Id); 
					}

					// Only a finished import is marked; a failed one is tried again the next time.
					chat.LegacyMessagesImported = true;
				}
				catch (Exception e)
				{
					// The exception is logged and swallowed; messages converted before the failure
					// stay both in Data and in the returned list.
					Logger.LogException (e);
				}
			}


			// This check also runs on fromTime-filtered lists, so a window with no Start entry
			// gets one prepended too.
			if (!messages.Any(x => x.Type == ChatMessageType.Start))
			{
				var startChatMessage = new ChatMessage {Type = ChatMessageType.Start, 
														ChatId = chatId, 
														Arg1 = chat.UserName, 
														ReceivedTimeUtc = new DateTime(chat.StartTimeUtc.Ticks, DateTimeKind.Utc),
														SentTimeUtc = new DateTime(chat.StartTimeUtc.Ticks, DateTimeKind.Utc)
						};

				Data.InsertOrIgnoreChatMessage(startChatMessage);

				messages.Insert (0, startChatMessage);
			}

			var endReason = chat.EndReason;
			// When no end reason is stored, one is derived in this order: BlockedByMe first, then
			// BlockedByUser, then DeletedUser.
			if (endReason == JsonChatEndReason.Undefined)
			{
				if (chat.BlockedByMe)
					endReason = JsonChatEndReason.BlockedByMe;
				else if (chat.BlockedByUser)
					endReason = JsonChatEndReason.BlockedByUser;
				else if (chat.IsUserDeleted)
					endReason = JsonChatEndReason.DeletedUser;
			}

			//Note: ChatEnd are temporary messages if the user is still active
			if (endReason != JsonChatEndReason.Undefined)
			{
				// The end entry is never written to Data; it carries the enum's numeric value as a
				// string in Arg2 and the current time.
				var endChatMessage = new ChatMessage {Type = ChatMessageType.End, 
														ChatId = chatId, 
														Arg1 = chat.UserName, 
														Arg2 = ((int)endReason).ToString(),
														ReceivedTimeUtc = DateTime.UtcNow,
														SentTimeUtc = DateTime.UtcNow
													};		
				messages.Add(endChatMessage);
			}

			return messages;
		}

		public void AddMessages(IEnumerable<ChatMessage> messages, bool unconfirmedMessages = false)
		{
			// A null or empty batch returns before State can be notified.
			if (messages == null || messages.Count() == 0)		
				return;

			var totalUnreadCountChange = 0;
			foreach (var message in messages)
			{
				if (message == null)
					continue;

				message.ReceivedTimeUtc = DateTime.UtcNow;

				var chat = Repository.Chats.Get (message.ChatId);
				// The delivered id advances before the insert check, so duplicates and Dummy
				// messages still move it; unconfirmed batches never do.
				if (!unconfirmedMessages && chat != null)
				{
					chat.LastDeliveredMessageId = Math.Max (chat.LastDeliveredMessageId, message.Id);
				}

				// Dummy messages and messages whose insert reports 0 are neither counted nor sent
				// to subscribers.
				if (message.Type == ChatMessageType.Dummy || Data.InsertOrIgnoreChatMessage(message) == 0)
				{
					continue;
				}

				// The count is read before OnChatMessage so the change can be measured, e.g. 2
				// before and 3 after adds 1.
				var unreadMessageCountBefore = chat?.UnreadMessageCount ?? 0;

				chat?.OnChatMessage(message);

				Repository.Chats.InsertOrReplace(chat);

				totalUnreadCountChange += chat != null ? (chat.UnreadMessageCount - unreadMessageCountBefore) : 0;

				// Each stored message reaches subscribers in its own one-element array.
				NotifyChatMessages (new [] { message });
			}

			if (totalUnreadCountChange != 0)
			{
				State.OnUnreadMessageCountChanged ();
			}
		}

		public void Subscribe (object subscriber, Action<IEnumerable<ChatMessage>> callback)
		{
			lock (_subscriptions)
			{
				// Subscribing again with the same object replaces its earlier callback.
				_subscriptions.RemoveAll(x=>x.Subscriber == subscriber);
				_subscriptions.Add(new Subscription(subscriber, callback));
			}
		}

		public void Unsubscribe (object subscriber)
		{
			lock (_subscriptions)
			{
				_subscriptions.RemoveAll(x=>x.Subscriber == subscriber);
			}
		}

		protected void NotifyChatMessages(IEnumerable<ChatMessage> messages)
		{	
			lock (_subscriptions)
			{
				// Callbacks run on the caller's thread while the lock is held; a callback that
				// subscribes or unsubscribes changes the list during enumeration, which List<T>
				// rejects with an exception.
				foreach (var subscriber in _subscriptions)
				{
					subscriber.Callback?.Invoke (messages);
				}
			}
		}
	}
}
