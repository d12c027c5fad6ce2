/*
 * Keeps the chats in memory, indexed by id and by owner user, and passes photos, users and chat
 * writes through to the IData store. Init must run first: it loads the stored chats into both
 * indexes. Each owner's list is re-sorted by COMPARER_CHAT when a chat is added, removed or
 * replaced through the single insert, and both indexes change together under _chatsLock. Changed
 * is raised by Init and the single insert, and by the bulk inserts only when they add a chat; the
 * bulk inserts run on a worker task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{
    public class Repository : IRepository, IChatRepository, IEntityRepository<Chat, string>, IUserRepository, IEntityRepository<User, string>, IPhotoRepository
    {
        /// <summary>
        /// Owner user id to that user's chats, sorted newest first; it holds the same Chat objects
        /// as _chats.
        /// </summary>
        private Dictionary<string, List<Chat>> _chatsByOwnerUserId;
        /// <summary>
        /// Chat id to chat, the lookup behind Get, Contains and the inserts.
        /// </summary>
        private Dictionary<string, Chat> _chats;
        // The chats change on a worker (InsertOrReplaceAllAsync) while the screens read them.
        private readonly object _chatsLock = new object();

        /// <summary>
        /// Resolved on every access, so whatever global instance is registered with
        /// DependencyService at call time is used.
        /// </summary>
        protected ILogger Logger => DependencyService.Get<ILogger>(DependencyFetchTarget.GlobalInstance);
        protected IApi Api => DependencyService.Get<IApi>(DependencyFetchTarget.GlobalInstance);
        protected IData Data => DependencyService.Get<IData>(DependencyFetchTarget.GlobalInstance);
        protected IState State => DependencyService.Get<IState>(DependencyFetchTarget.GlobalInstance);

        public IPhotoRepository Photos => this;
        public IChatRepository Chats => this;
        public IUserRepository Users => this;

        public Repository()
        {
            _chats = new Dictionary<string, Chat>();
            _chatsByOwnerUserId = new Dictionary<string, List<Chat>>();
        }

        /// <summary>
        /// Loads synchronously; the returned task is already complete.
        /// </summary>
        public Task Init()
        {
            Helper.TRACE("Repository.Init");

            InitChats();
            return Task.FromResult(0);
        }

        #region IPhotoRepository

        /// <summary>
        /// A null user id gives null without asking the store.
        /// </summary>
        string IPhotoRepository.Get(string userId, UserPhotoSize size)
        {
            if (userId == null)
            {
                return null;
            }

            return Data.GetUserPhoto(userId, size);
        }

        /// <summary>
        /// A null user id is ignored and nothing is stored.
        /// </summary>
        void IPhotoRepository.InsertOrReplace(string userId, UserPhotoSize size, string photo)
        {
            if (userId == null)
            {
                return;
            }

            Data.InsertOrReplaceUserPhoto(userId, size, photo);
        }

        #endregion

        #region IChats

        void InitChats()
        {
            foreach (var chat in Data.GetChats())
            {
                chat.IsDirty = false;

                AddChat(chat);
            }

            // Raised once after all stored chats are indexed, not once per chat.
            NotifyChatsChanged();
        }

        void AddChat(Chat chat)
        {
            lock (_chatsLock)
            {
                List<Chat> chatsByOwnerUserId;
                // The owner's list is created the first time that owner gets a chat.
                if (!_chatsByOwnerUserId.TryGetValue(chat.OwnerUserId, out chatsByOwnerUserId))
                {
                    chatsByOwnerUserId = new List<Chat>();
                    _chatsByOwnerUserId[chat.OwnerUserId] = chatsByOwnerUserId;
                }

                // The inserts call this only for ids that GetChat did not find.
                chatsByOwnerUserId.Add(chat);
                // The whole list is re-sorted after each add so it stays newest first.
                chatsByOwnerUserId.Sort(COMPARER_CHAT);

                _chats[chat.Id] = chat;
            }
        }

        /// <summary>
        /// Re-sorts the owner's list after a chat in it was changed in place; nothing is added or
        /// replaced, and an owner with no list is skipped.
        /// </summary>
        void UpdateChat(Chat chat)
        {
            lock (_chatsLock)
            {
                List<Chat> chatsByOwnerUserId;
                if (_chatsByOwnerUserId.TryGetValue(chat.OwnerUserId, out chatsByOwnerUserId))
                {
                    chatsByOwnerUserId.Sort(COMPARER_CHAT);
                }
            }
        }

        void RemoveChat(string chatId)
        {
            lock (_chatsLock)
            {
                Chat chat;
                // An unknown id is ignored.
                if (!_chats.TryGetValue(chatId, out chat))
                {
                    return;
                }

                List<Chat> chatsByOwnerUserId;
                if (_chatsByOwnerUserId.TryGetValue(chat.OwnerUserId, out chatsByOwnerUserId))
                {
                    chatsByOwnerUserId.Remove(chat);
                    chatsByOwnerUserId.Sort(COMPARER_CHAT);
                }

                _chats.Remove(chatId);
            }
        }

        private Chat GetChat(string chatId)
        {
            if (chatId == null)
            {
                return null;
            }

            Chat chat;
            // Read under the lock because the bulk inserts add chats from a worker thread.
            lock (_chatsLock)
                _chats.TryGetValue(chatId, out chat);

            return chat;
        }

        IEnumerable<Chat> IChatRepository.GetAll(string userId)
        {
            // A null user gets an empty list without touching the index.
            if (userId == null)
            {
                return new List<Chat>();
            }

            lock (_chatsLock)
            {
                List<Chat> chats;
                _chatsByOwnerUserId.TryGetValue(userId, out chats);

                if (chats == null)
                {
                    return new List<Chat>();
                }

                // A copy is returned, so callers can enumerate it while a worker adds to or
                // re-sorts the live list.
                return chats.ToList();
            }
        }

        Chat IEntityRepository<Chat, string>.Get(string chatId)
        {
            return GetChat(chatId);
        }

        void IChatRepository.ResetUnreadMessageCount(string chatId)
        {
            var chat = GetChat(chatId);
            if (chat != null)
            {
                // Captured before marking read, so State is told of a change only when there were
                // unread messages.
                var needsUpdate = chat.UnreadMessageCount > 0;

                chat.MarkAllMessagesRead();
                Data.UpdateUnreadMessageCount(chatId, 0);

                if (needsUpdate)
                {
                    State.OnUnreadMessageCountChanged();
                }
            }
        }

        #region IEntityRepository<Chat>

        bool IEntityRepository<Chat, string>.Contains(string id)
        {
            // A null id throws here, while Get returns null for it.
            lock (_chatsLock)
                return _chats.ContainsKey(id);
        }

        void IEntityRepository<Chat, string>.InsertOrReplace(Chat chat)
        {
            if (chat == null)
            {
                return;
            }

            Helper.TRACE("Repository.Chats.InsertOrReplace", chat.Id);

            // An existing chat object is updated in place and keeps its place in the indexes; the
            // store below is given the incoming object.
            var existingChat = GetChat(chat.Id);
            if (existingChat != null)
            {
                existingChat.Update(chat);
                UpdateChat(chat);
            }
            else
            {
                AddChat(chat);
            }

            Data.InsertOrReplaceChat(chat);

            // Raised on every call, whether the chat was new or updated.
            NotifyChatsChanged();
        }

        Task IChatRepository.InsertOrReplaceAllAsync(string userId, IEnumerable<JsonChat> chats)
        {
            // A null or empty sequence returns a finished task and starts no worker.
            if (chats == null || chats.Count() == 0)
            {
                return Task.FromResult(0);
            }

            Helper.TRACE("Repository.Chats.InsertOrReplaceAllAsync", chats.Count());

            // The merge runs on a worker task; awaiting it tells the caller the store writes are
            // done.
            return Task.Factory.StartNew(() =>
            {
                var chatsChanged = false;
                var chatsToUpdate = new List<Chat>();

                foreach (var jsonChat in chats)
                {
                    if (jsonChat == null)
                    {
                        continue;
                    }

                    var chat = GetChat(jsonChat.Id);
                    if (chat != null)
                    {
                        chat.Update(jsonChat);

                        chatsToUpdate.Add(chat);
                    }
                    else
                    {
                        // A chat not yet known here is built from the JSON with userId as its
                        // owner.
                        chat = new Chat(userId, jsonChat);

                        AddChat(chat);

                        chatsToUpdate.Add(chat);

                        chatsChanged = true;
                    }
                }

                // Changed fires only if at least one chat was new, and before any store write.
                if (chatsChanged)
                {
                    NotifyChatsChanged();
                }

                // Every chat seen, new or updated, is written to the store after the event.
                foreach (var chat in chatsToUpdate)
                {
                    Data.InsertOrReplaceChat(chat);
                }
            });
        }

        Task IChatRepository.InsertOrReplaceAllAsync(IEnumerable<Chat> chats)
        {
            if (chats == null || chats.Count() == 0)
            {
                return Task.FromResult(0);
            }

            Helper.TRACE("Repository.Chats.InsertOrReplaceAllAsync", chats.Count());

            return Task.Factory.StartNew(() =>
            {
                var chatsChanged = false;
                var chatsToUpdate = new List<Chat>();

                foreach (var incomingChat in chats)
                {
                    if (incomingChat == null)
                    {
                        continue;
                    }

                    var chat = GetChat(incomingChat.Id);
                    if (chat != null)
                    {
                        chat.Update(incomingChat);

                        chatsToUpdate.Add(chat);
                    }
                    else
                    {
                        // The incoming object itself becomes the cached chat, not a copy.
                        chat = incomingChat;

                        AddChat(chat);

                        chatsToUpdate.Add(chat);

                        chatsChanged = true;
                    }
                }

                if (chatsChanged)
                {
                    NotifyChatsChanged();
                }

                foreach (var chat in chatsToUpdate)
                {
                    Data.InsertOrReplaceChat(chat);
                }
            });
        }

        void IEntityRepository<Chat, string>.Delete(string id)
        {
            // Removed from the store first, then from both indexes; no Changed event is raised.
            Data.DeleteChat(id);
            RemoveChat(id);
        }

        #endregion

        /// <summary>
        /// Guards only adding and removing handlers; raising the event reads the field without it.
        /// </summary>
        private object _chatsChangedLock = new object();
        private EventHandler _chatsChanged;
        event EventHandler IChatRepository.Changed
        {
            add
            {
                lock (_chatsChangedLock)
                {
                    _chatsChanged += value;
                }
            }
            remove
            {
                lock (_chatsChangedLock)
                {
                    _chatsChanged -= value;
                }
            }
        }

        protected void NotifyChatsChanged()
        {
            // Handlers run on the caller's thread, which for the bulk inserts is the worker
            // thread.
            _chatsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region IUser

        User IEntityRepository<User, string>.Get(string id)
        {
            return Data.GetUser(id);
        }

        bool IEntityRepository<User, string>.Contains(string id)
        {
            // Loads the whole user from the store just to test whether it exists.
            return Data.GetUser(id) != null;
        }

        void IEntityRepository<User, string>.InsertOrReplace(User user)
        {
            if (user == null)
            {
                return;
            }

            Data.InsertOrReplaceUser(user);
        }

        void IEntityRepository<User, string>.Delete(string id)
        {
            // Users cannot be deleted through this repository; any call throws.
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// One shared comparer serves every sort of the owner lists.
        /// </summary>
        private static ChatComparer COMPARER_CHAT = new ChatComparer();

        private class ChatComparer : IComparer<Chat>
        {
            /// <summary>
            /// Orders by newest last message, then newest start time, then id ascending so ties
            /// still have a fixed order. Example: two chats with equal dates and ids "a" and "b"
            /// sort "a" first.
            /// </summary>
            public int Compare(Chat x, Chat y)
            {
                var result = y.LastMessageDateUtc.CompareTo(x.LastMessageDateUtc);
                if (result == 0)
                {
                    result = y.StartTimeUtc.CompareTo(x.StartTimeUtc);
                }
                if (result == 0)
                {
                    result = x.Id.CompareTo(y.Id);
                }

                return result;
            }
        }
    }
}
