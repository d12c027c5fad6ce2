/*
 * Client session state: offline, server-down and menu flags, the current chat, the user and a
 * cached JsonMyUser, with events for offline, chat and user-status changes. Update applies a
 * JsonServerState and can skip saving the last delivered message id, while ToJson builds the
 * JsonClientState that IApi's Sync and SendMessage accept.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Seldania
{
	public interface IState : IInitializable, INotifyPropertyChanged
	{
		string LastValidEmail { set; get; }
		bool IsMenuDisabled { set; get; }

		string Debug { set; get; }

		bool IsFakeUser { get; }
		bool IsOffline { set; get; }
		bool IsServerDown { set; get; }

		int NumOfMatches { get; }

		Chat CurrentChat { get; }

		User User { get; }
		JsonMyUser CachedMyUser { set; get; }
		JsonDailyQuote CurrentDailyQuote { set; get; }
		JsonArticle CurrentArticle { set; get; }
		void MarkCurrentArticleAsExpired();

		/// <summary>
		/// The unread messages of the user's chats in the repository; OnUnreadMessageCountChanged
		/// tells that it changed.
		/// </summary>
		int UnreadMessageCount { get; }
		void OnUnreadMessageCountChanged();

		bool IsFirstRun { set; get; }
		bool IsFirstLike { set; get; }
		bool IsHomePageReady { set; get; }

		void AskForRating();
		bool CanPromptToUser();

		void Clear();
		Task Update(JsonServerState serverState, bool saveLastDeliveredMessageId = true);
		JsonClientState ToJson();

		event EventHandler IsOfflineChanged;
		event EventHandler CurrentChatChanged;
		event EventHandler UserStatusChanged;
	}
}
