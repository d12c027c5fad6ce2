/*
 * Event data pairing a chat with the kind of notification raised about it.
 */
using System;

namespace Seldania
{
	public class ChatNotificationEventsArgs : EventArgs
	{
		public Chat Chat { get; private set; }
		public ChatNotificationType NotificationType { get; private set; }

		public ChatNotificationEventsArgs(Chat chat, ChatNotificationType notificationType)
		{
			Chat = chat;
			NotificationType = notificationType;
		}
	}
}
