/*
 * One row of the chat list: the chat, the time of its last message as the list last sorted it,
 * and the other user's small photo once it is loaded.
 */
using System;

namespace Seldania
{
	public class ChatSummary : ObservableObject
	{
		public ChatSummary(Chat chat)
		{
			Chat = chat;
			_lastMessageDateUtc = chat.LastMessageDateUtc;
		}

		public Chat Chat { get; private set; }

		DateTime _lastMessageDateUtc;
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

		string _userPhoto;
		public string UserPhoto
		{
			get { return _userPhoto; }
			set
			{
				if (_userPhoto != value)
				{
					_userPhoto = value;
					NotifyPropertyChanged("UserPhoto");
				}
			}
		}

		public override string ToString()
		{
			return Chat?.UserName + " " + LastMessageDateUtc;
		}
	}
}
