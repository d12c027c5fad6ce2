/*
 * Declares contracts for ads, chat messages, chats and data access. IAdManager reports banner
 * errors tagged with an AdSource. IChatMessageManager pushes message batches to subscribers.
 * IChatRepository adds per-user queries, bulk replace and a Changed event to the generic entity
 * repository. IData exposes users, chats, photos and messages behind an asynchronous Init.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Seldania
{
    interface IAdManager
    {
        Task<bool> ShowInterstitialAsync();
        /// <summary>
        /// Error text and code are both optional, so a failure can be reported with neither.
        /// </summary>
        void OnBannerError(AdSource source, string error = null, int? code = null);
    }

    public interface IChatMessageManager
    {
        IEnumerable<ChatMessage> GetChatMessages(string chatId, DateTime? fromTime = null);
        void AddMessages(IEnumerable<ChatMessage> messages, bool unconfirmedMessages = false);

        void Subscribe(object subscriber, Action<IEnumerable<ChatMessage>> callback);
        /// <summary>
        /// Subscriptions are keyed by the subscriber object, so the same instance passed to
        /// Subscribe must be passed here.
        /// </summary>
        void Unsubscribe(object subscriber);
    }

    public interface IChatRepository : IEntityRepository<Chat, string>
    {
        void ResetUnreadMessageCount(string chatId);
        IEnumerable<Chat> GetAll(string userId);
        Task InsertOrReplaceAllAsync(IEnumerable<Chat> chats);
        Task InsertOrReplaceAllAsync(string userId, IEnumerable<JsonChat> chats);
        event EventHandler Changed;
    }

    public interface IData
    {
        Task Init();
        IDataBag Bag { get; }

        User GetUser(string userId);
        int InsertOrReplaceUser(User user);

        List<Chat> GetChats();
        int InsertOrReplaceChat(Chat chat);
        void UpdateUnreadMessageCount(string chatId, int count);
        int DeleteChat(string chatId);

        int InsertOrReplaceUserPhoto(string userId, UserPhotoSize size, string photo);
        string GetUserPhoto(string userId, UserPhotoSize size);

        List<ChatMessage> GetChatMessages(string chatId, DateTime fromTime);
        int InsertOrIgnoreChatMessage(ChatMessage message);
    }
}
