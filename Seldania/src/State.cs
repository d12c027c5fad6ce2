/*
 * Holds the signed-in user, their chats and the current chat for the app, and stores most values
 * under string keys through the inherited Load/Save and LoadObject/SaveObject helpers, so they can
 * be restored later. Init must run before anything that touches _serviceLocator; it restores the
 * saved user and current chat. Update then applies each server snapshot in a fixed order: user,
 * then chats, then undelivered messages. The property setters raise change notifications and
 * custom events. The current-chat and message counters also drive a throttled prompt that asks for
 * a rating or for feedback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Seldania
{
    public class State: Initializable, IState
    {
        public State()
        {
            // Chats is only ever this one collection, since its setter is private and unused here,
            // so views bound to it see every later Add and Clear.
            Chats = new System.Collections.ObjectModel.ObservableCollection<Chat>();
        }

        /// <summary>
        /// base.Init runs first, before any use of _serviceLocator. The current chat is restored
        /// only when a user was restored, and its stored messages are loaded for that user.
        /// </summary>
        public override void Init(IServiceLocator serviceLocator)
        {
            base.Init(serviceLocator);
            // The object loaded here differs from the null field, so the User setter saves it
            // again, subscribes to it and registers its Id with OneSignal.
            User = LoadObject<User>("User");
            if (User != null)
            {
                var currentChat = LoadObject<Chat>("CurrentChat");
                if (currentChat != null)
                {
                    List<ChatMessage> messages = _serviceLocator.Storage.LoadChatMessages(currentChat, User);
                    currentChat.LoadMessages(messages);
                    Chats.Add(currentChat);
                    // _lastCurrentChatId is stored as well, so restoring the same chat here does
                    // not count a new match.
                    CurrentChat = currentChat;
                }
            }

			// Any configuration property change raises CurrentChatChanged. Each call to Init adds
			// another such handler.
			_serviceLocator.Configuration.PropertyChanged += (sender, e) =>
			{
				NotifyCurrentChatChanged();
			};
        }

        /// <summary>
        /// Setting User to null unregisters from OneSignal and raises UserStatusChanged. Chats is
        /// not emptied here, and the rating request counters are not reset.
        /// </summary>
        public void Clear()
        {
            User = null;
            CurrentChat = null;
            CachedMyUser = null;
            _lastCurrentChatId = null;
            LastCurrentChatMessageCount = 0;
            LastValidEmail = null;
            _isUserHappy = false;
        }

        public bool IsFakeUser
        {
            get { 
                // CachedMyUser is already null when it belongs to another account, so only the
                // current user's cached email is checked.
                return CachedMyUser != null && CachedMyUser.Email != null && ( CachedMyUser.Email.EndsWith("example.com")); 
            }
        }

        public string LastValidEmail
        {
            get { return Load<string>("LastValidEmail"); }
            set { Save<string>("LastValidEmail", value); }
        }

        public JsonMyUser CachedMyUser
        {
            get { 
                // The cached profile is returned only when its Id equals the signed-in User.Id.
                // For example, a profile cached for user "a" reads as null after user "b" signs
                // in.
                var res = LoadObject<JsonMyUser>("CachedMyUser"); 
                if (User == null || res == null) {
                    return null;
                }
                if (!object.Equals(User.Id, res.Id)) {
                    return null;
                }
                return res;
                
            }
            set { 
                SaveObject<JsonMyUser>("CachedMyUser", value); 
                NotifyPropertyChanged("CachedMyUser");
            }
        }

        /// <summary>
        /// The newest daily quote and the current article, kept across restarts.
        /// </summary>
        public JsonDailyQuote CurrentDailyQuote
        {
            get { return LoadObject<JsonDailyQuote>("CurrentDailyQuote"); }
            set
            {
                SaveObject("CurrentDailyQuote", value);
                NotifyPropertyChanged("CurrentDailyQuote");
            }
        }

        public JsonArticle CurrentArticle
        {
            get { return LoadObject<JsonArticle>("CurrentArticle"); }
            set
            {
                SaveObject("CurrentArticle", value);
                NotifyPropertyChanged("CurrentArticle");
            }
        }

        /// <summary>
        /// The article has been read: it expires now, so the next home load replaces it.
        /// </summary>
        public void MarkCurrentArticleAsExpired()
        {
            // The copy read from storage is changed and then assigned back through the setter.
            // Changing it without the assignment would neither save it nor raise the notification.
            var article = CurrentArticle;
            if (article != null)
            {
                article.ExpiryDate = DateTime.UtcNow;
                CurrentArticle = article;
            }
        }

        /// <summary>
        /// Summed over the signed-in user's chats in the repository (none before it is there).
        /// </summary>
        public int UnreadMessageCount
        {
            get
            {
                // The repository may not be registered yet, and then the count is 0. Nothing
                // raises this property's notification on its own, so callers use
                // OnUnreadMessageCountChanged.
                var repository = DependencyService.Get<IRepository>();
                if (User == null || repository == null)
                {
                    return 0;
                }
                return repository.Chats.GetAll(User.Id).Sum(x => x.UnreadMessageCount);
            }
        }

        public void OnUnreadMessageCountChanged()
        {
            NotifyPropertyChanged("UnreadMessageCount");
        }

        /// <summary>
        /// True until the user has been through the tutorial or has a photo.
        /// </summary>
        public bool IsFirstRun
        {
            // When nothing has been stored yet, this reads as true.
            get { return Load<bool>("IsFirstRun", true); }
            set
            {
                Save("IsFirstRun", value);
                NotifyPropertyChanged("IsFirstRun");
            }
        }

        public bool IsFirstLike
        {
            // The value is kept in the configuration, not in this class's storage.
            get { return _serviceLocator.Configuration.IsFirstLike; }
            set { _serviceLocator.Configuration.IsFirstLike = value; }
        }

        bool _isHomePageReady;
        public bool IsHomePageReady
        {
            get { return _isHomePageReady; }
            set
            {
                _isHomePageReady = value;
                NotifyPropertyChanged("IsHomePageReady");
            }
        }

        bool _isMenuDisabled;
        public bool IsMenuDisabled
        {
            get { return _isMenuDisabled; }
            set
            {
                _isMenuDisabled = value;
                NotifyPropertyChanged("IsMenuDisabled");
            }
        }

        string _debug;
        public string Debug
        {
            get { return _debug; }
            set
            {
                _debug = value;
                NotifyPropertyChanged("Debug");
            }
        }

        User _user;
        public User User
        {
            get { return _user; }
            private set
            {
                // Assigning the same user again does nothing, so OneSignal registration and the
                // events are not repeated.
                if (!object.Equals(_user, value))
                {   
                    if (_user != null)
                    {
                        // The old user is detached first. Otherwise its later changes would still
                        // run HandleUserPropertyChanged and overwrite the stored "User" with the
                        // new one.
                        _user.PropertyChanged -= HandleUserPropertyChanged;
                    }
                    _user = value;
                    SaveObject("User", _user);
                    if (_user != null)
                    {
                        _user.PropertyChanged += HandleUserPropertyChanged;
						_serviceLocator.OneSignal.RequestNotificationPermission();
						_serviceLocator.OneSignal.RegisterUser(_user.Id);
                    }
                    else
                    {
						_serviceLocator.OneSignal.UnregisterUser();
                    }
                    NotifyPropertyChanged("User");
					NotifyUserStatusChanged();
                }
            }
        }

        Chat _currentChat;
        public Chat CurrentChat
        {
            get { return _currentChat; }
            private set
            {
				// Reassigning an equal chat is ignored. Otherwise the setter would re-save it and
				// raise both notifications again.
				if (!object.Equals(_currentChat, value))
				{
					if (_currentChat != null)
					{
						_currentChat.PropertyChanged -= HandleCurrentChatPropertyChanged;
					}
					_currentChat = value;
					SaveObject("CurrentChat", _currentChat);

					if (_currentChat != null)
					{
						// Only a chat with a different Id counts as a new match. That resets the
						// happiness flag and the message counter for the rating prompt. Because
						// _lastCurrentChatId survives a null current chat, going from chat "a" to
						// null and back to "a" does not count twice.
						if (!object.Equals(_lastCurrentChatId, _currentChat.Id))
						{
							_lastCurrentChatId = _currentChat.Id;
							_isUserHappy = false;
                            NumOfMatches++;
							LastCurrentChatMessageCount = 0;
						}
						_currentChat.PropertyChanged += HandleCurrentChatPropertyChanged;
					}
					NotifyPropertyChanged("CurrentChat");
					NotifyCurrentChatChanged();
				}
			}
        }

        /// <summary>
        /// The Id is stored rather than kept in a field, so the new-match comparison still holds
        /// after Init restores the chat.
        /// </summary>
        string _lastCurrentChatId
        {
            get { return Load<string>("_lastCurrentChatId", null); }
            set { Save<string>("_lastCurrentChatId", value); }
        }

        const int MAX_RATING_REQUESTS = 2;

        bool ShouldRequestRating
        {
            get
            {
                // All four conditions must hold. For example, with 1 earlier request, a happy
                // user, 3 matches and 2 matches at the last request, the prompt is allowed. With 3
                // and 3 matches, it is not.
                return !IsOffline && _numOfRatingRequests < MAX_RATING_REQUESTS && _isUserHappy && NumOfMatches > _numOfMatchesAtLastRatingRequest;
            }
        }

        int _numOfRatingRequests
        {
            get { return Load<int>("_numOfRatingRequests", 0); }
            set { Save<int>("_numOfRatingRequests", value); }
        }

        bool _isUserHappy
        {
            get { return Load<bool>("_isUserHappy", false); }
            set { Save<bool>("_isUserHappy", value); }
        }

        public int _numOfMatchesAtLastRatingRequest
        {
            get { return Load<int>("_numOfMatchesAtLastRatingRequest", 0); }
            set { Save<int>("_numOfMatchesAtLastRatingRequest", value); }
        }

        public int NumOfMatches
        {
            get { return Load<int>("NumOfMatches", 0); }
            set { Save<int>("NumOfMatches", value); }
        }

        void StopRatingRequests()
        {
            // One past the maximum, so ShouldRequestRating stays false for as long as this stored
            // counter is kept.
            _numOfRatingRequests = MAX_RATING_REQUESTS + 1;
        }

        /// <summary>
        /// Starts one minute in the past, so the first CanPromptToUser call passes the 30-second
        /// check.
        /// </summary>
        DateTime _lastTimePromptShown = DateTime.Now.Subtract(new TimeSpan(0, 1, 0));

        /// <summary>
        /// A true result also records the time, so a second call within 30 seconds returns false.
        /// </summary>
        public bool CanPromptToUser()
        {
            if ((DateTime.Now - _lastTimePromptShown).TotalSeconds > 30) {
                _lastTimePromptShown = DateTime.Now;
                return true;
            }
            return false;
        }

        public void AskForRating()
        {
            // Thanks to short-circuiting, the 30-second throttle is used only when a rating
            // request is due.
            if (ShouldRequestRating && CanPromptToUser())
            {
                // Both counters are updated before the dialog is shown, so dismissing it still
                // uses up one of the two requests.
                _numOfRatingRequests++;
                _numOfMatchesAtLastRatingRequest = NumOfMatches;
                App.UIDispatcher.DisplayQuestion("", AppResources.TitleEnjoying, AppResources.Yess, AppResources.NotReally, () =>
                {
                    App.UIDispatcher.DisplayQuestion("", AppResources.MessageAskRating, AppResources.OkSure, AppResources.NoThanks, () =>
                    {
                        StopRatingRequests();
                        // If opening the rating link throws, Android falls back to the upgrade
                        // link. On other platforms the exception is only logged.
                        try
                        {
                            Device.OpenUri(new Uri(App.ServiceLocator.Configuration.RateAppUrl));
                        }
                        catch (Exception ex)
                        {
                            App.ServiceLocator.Logger.LogException(ex, "Rating");
                            if (Device.OS == TargetPlatform.Android)
                            {
                                Device.OpenUri(new Uri(App.ServiceLocator.Configuration.UpgradeAppUrl));
                            }
                        }
                    });
                }, () =>
                {
                    // A user who answers "not really" is offered the feedback page instead. Only
                    // accepting that offer stops later requests.
                    App.UIDispatcher.DisplayQuestion("", AppResources.TitleAskFeedback, AppResources.OkSure, AppResources.NoThanks, () =>
                    {
                        StopRatingRequests();
                        Device.OpenUri(new Uri(App.ServiceLocator.Configuration.FeedbackUrl));
                    });
                });   
            }
        }

        /// <summary>
        /// Counts only incoming messages in the current chat. It is reset to 0 whenever a new chat
        /// becomes current.
        /// </summary>
        public int LastCurrentChatMessageCount { 
            get { return Load<int>("LastCurrentChatMessageCount", 0); } 
            private set { Save<int>("LastCurrentChatMessageCount", value); }
        }

		bool _isOffline;
        public bool IsOffline
		{
            get { return _isOffline; }
			set
			{
				// Notifications and IsOfflineChanged fire only when the value really flips.
				if (!object.Equals(_isOffline, value))
				{
					_isOffline = value;
					NotifyPropertyChanged("IsOffline");
					NotifyIsOfflineChanged();
				} 
			}
		}

        public event EventHandler IsOfflineChanged;

        protected void NotifyIsOfflineChanged()
        {   
            if (IsOfflineChanged != null) {
                IsOfflineChanged(this, EventArgs.Empty);
            }
        }

		bool _isServerDown;
		public bool IsServerDown
		{
			get { return _isServerDown; }
			set
			{
				if (!object.Equals(_isServerDown, value))
				{
					_isServerDown = value;
					NotifyPropertyChanged("IsServerDown");
				}
			}
		}

        void HandleCurrentChatPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Every property change of the current chat re-saves the whole chat.
            SaveObject("CurrentChat", _currentChat);
        }

        IList<Chat> _chats;
        public IList<Chat> Chats
        {
            get { return _chats; }
            private set
            {
                _chats = value;
                NotifyPropertyChanged("Chats");
            }
        }

        void HandleUserPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // The user is re-saved on every change. UserStatusChanged is raised only for Status
            // and PhotoStatus.
            SaveObject("User", _user);
            if (args.PropertyName == "Status" || args.PropertyName == "PhotoStatus")
            {
				NotifyUserStatusChanged();
            }
        }

        EventHandler _handlerUserStatusChanged;

        public event EventHandler UserStatusChanged
        {
            // A new subscriber is called at once with the current state, then added. It therefore
            // does not need to read the state separately.
            add
            {
                if (value != null)
                {
                    value(this, EventArgs.Empty);
                }
                _handlerUserStatusChanged += value;
            }
            remove
            {
                _handlerUserStatusChanged -= value;
            }
        }

        protected void NotifyUserStatusChanged()
        {
            if (_handlerUserStatusChanged != null)
            {
                _handlerUserStatusChanged(this, EventArgs.Empty);
            }
        }

        EventHandler _handlerCurrentChatChanged;

        public event EventHandler CurrentChatChanged
        {
            // Works like UserStatusChanged: the handler runs immediately on subscription.
            add
            {
                if (value != null)
                {
                    value(this, EventArgs.Empty);
                }
                _handlerCurrentChatChanged += value;
            }
            remove
            {
                _handlerCurrentChatChanged -= value;
            }
        }

        protected void NotifyCurrentChatChanged()
        {
            if (_handlerCurrentChatChanged != null) {
                _handlerCurrentChatChanged(this, EventArgs.Empty);
            }
        }

        public JsonClientState ToJson()
        {
            // UserId carries the OneSignal player id, not User.Id.
            var clientState = new JsonClientState
            {
            	UserId = _serviceLocator.OneSignal.PlayerId
            };
			Chat currentChat = CurrentChat;
            // Only the current chat's delivery position is reported. With no current chat,
            // ChatStates is left unset.
            if (currentChat != null)
            {
                clientState.ChatStates = new JsonClientChatState[]
                {
                    new JsonClientChatState {
                        ChatId = currentChat.Id,
                        LastDeliveredMessageId = currentChat.LastDeliveredMessageId
                    }
                };
            }
            return clientState;
        }

        /// <summary>
        /// A null snapshot is ignored. The user is updated first because chat loading and message
        /// direction both depend on User.
        /// </summary>
        public async Task Update(JsonServerState serverState, bool saveLastDeliveredMessageId = true)
        {
            if (serverState != null)
            {
                UpdateUser(serverState);   
                UpdateChats(serverState);
                UpdateChatMessages(serverState, saveLastDeliveredMessageId);
                NotifyTimeProgress();
            }
        }

        public void UpdateUser(JsonServerState state)
        {
            // A differing Id counts as a new user, including the first user when none was signed
            // in. The chats of the previous user are then dropped.
            bool newUser = !object.Equals(User == null ? null : User.Id, state.UserId);
            if (newUser)
            {
                User = new User
                {
                    Id = state.UserId
                };
                CurrentChat = null;
                Chats.Clear();
            }
            User.Status = state.UserStatus;
            User.PhotoStatus = state.UserPhotoStatus;
        }

        /// <summary>
        /// The reveal flags are read before chat.Update, so only false-to-true changes produce
        /// system messages. Those messages are added in the order Start, Liked, Like, DoubleLike.
        /// </summary>
        void UpdateChat(Chat chat, JsonChat json, bool isNew)
        {
            bool wasRevealed = chat.IsRevealed;
            bool wasUserRevealed = chat.IsUserRevealed;
            bool wasMeRevealed = chat.IsMeRevealed;
            bool wasOpen = chat.IsOpen;

            chat.Update(json); // update state

            List<ChatMessage> messages = new List<ChatMessage>();

            if (isNew)
            {
                messages.Add(new ChatMessage
                    {
                        Type = ChatMessageType.Start,
                        ChatId = chat.Id,
                        Args = new[] { chat.UserName },
                    });
            }
            if (!wasUserRevealed && chat.IsUserRevealed) // notify of new state (if any)
            {
                messages.Add(new ChatMessage
                    {
                        ChatId = chat.Id,
                        Type = ChatMessageType.Liked,
                        Args = new[] { chat.UserName }
                    });
            }
            if (!wasMeRevealed && chat.IsMeRevealed)
            {
                messages.Add(new ChatMessage
                    {
                        ChatId = chat.Id,
                        Type = ChatMessageType.Like,
                        Args = new[] { chat.UserName }
                    });
            }
            if (!wasRevealed && chat.IsRevealed)
            {
                messages.Add(new ChatMessage
                    {
                        ChatId = chat.Id,
                        Type = ChatMessageType.DoubleLike,
                        Args = new[] { chat.UserName }
                    });
            }

            chat.AddMessages(messages, true); // add all
        }

        void UpdateChats(JsonServerState state)
        {
            // Local open chats missing from the server list are closed. If the list is null or
            // empty, every open chat is closed.
            var openChats = Chats.Where(x => x.IsOpen);
            foreach (var chat in openChats)
            {
                if (state.Chats == null || state.Chats.Length == 0 || state.Chats.Count(x => x.Id == chat.Id) == 0)
                {
                    chat.Close();
                }
            }

            if (state.Chats != null)
            {
                foreach (var jsonChat in state.Chats)
                {
                    var chatId = jsonChat.Id;
                    // Chats are matched by Id. An unknown Id creates a chat, loads its stored
                    // messages for the current user and adds it. Only then are the server values
                    // applied, so the Start message follows any stored history.
                    var existing = Chats.SingleOrDefault(x => x.Id == chatId);
                    bool isNew = existing == null;
                    if (isNew)
                    {
                        existing = new Chat(chatId);
                        List<ChatMessage> messages = _serviceLocator.Storage.LoadChatMessages(existing, User);
                        existing.LoadMessages(messages);
                        Chats.Add(existing);
                    }
                    UpdateChat(existing, jsonChat, isNew);
                }
            }

            Chat currentChat = null;
            if (state.Chats != null)
            {
                // The current chat is the server chat marked both current and open. If there is
                // none, CurrentChat becomes null. If there are two, SingleOrDefault throws.
                string newCurrentChatId = state.Chats.Where(x => x.IsCurrent && x.IsOpen).Select(x => x.Id).SingleOrDefault();
                currentChat = Chats.SingleOrDefault(x => x.Id == newCurrentChatId);
            }
            CurrentChat = currentChat;
        }

        void UpdateChatMessages(JsonServerState state, bool saveLastDeliveredMessageId)
        {
            if (state.UndeliveredChatMessages == null)
            {
                return; 
            }

            // Messages are grouped per chat. A group whose chat is not in Chats is reported to the
            // console and skipped.
            foreach (var chatGroup in state.UndeliveredChatMessages.GroupBy(x => x.ChatId))
            {
                var chatId = chatGroup.Key;
                var chat = Chats.SingleOrDefault(x => x.Id == chatId);
                if (chat == null) {
                    _serviceLocator.Platform.WriteConsole("Error on State.UpdateChatMessages");
                    continue;
                }
                
                List<ChatMessage> messages = new List<ChatMessage>();
                foreach (var m in chatGroup) { 
                    // Direction comes from the sender: the signed-in user's own messages become
                    // Outcoming, and all others become Incoming.
                    var chatMessage = new ChatMessage {
                        Id = m.Id,
                        ChatId = m.ChatId,
                        Type = object.Equals(m.SenderUserId, User.Id) 
                            ? ChatMessageType.Outcoming
                            : ChatMessageType.Incoming,
                        Text = m.Text
                    };
                    messages.Add(chatMessage);
                }

                // A failure while adding messages to one chat is logged, and the remaining chats
                // are still processed.
                try {
                    chat.AddMessages(messages, saveLastDeliveredMessageId);
                } catch (Exception ex) {
                    App.ServiceLocator.Logger.LogException(ex, "State.UpdateChatMessages");
                }
            }

            try
            {
                if (CurrentChat != null)
                {
                    // Counts only incoming messages in the current chat. The user is marked happy
                    // once the running total exceeds 7. For example, 5 messages and then 3 more
                    // give 8, which sets the flag.
                    int currentChatMessages = state.UndeliveredChatMessages.Count(x => x != null && x.ChatId == CurrentChat.Id && ! object.Equals(x.SenderUserId, User.Id));
                    if (currentChatMessages > 0)
                    {
                        LastCurrentChatMessageCount += currentChatMessages;
                        _isUserHappy = LastCurrentChatMessageCount > MIN_MESSAGES_FOR_A_GOOD_CHAT;
                    }
                }
            }
            catch (Exception ex)
            {
                App.ServiceLocator.Logger.LogException(ex, "State.UpdateChatMessages.2");
            }

        }

        const int MIN_MESSAGES_FOR_A_GOOD_CHAT = 7;

        void NotifyTimeProgress()
        {
        }
    }
}
