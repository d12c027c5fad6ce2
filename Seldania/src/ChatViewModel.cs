/*
 * View model for a timed one-to-one chat screen. It attaches to the chat that the shared State
 * reports as current, passes that chat's messages to the view through the AddMessages and
 * ClearMessages events, and lets the view page back through older messages with GetTailMessages
 * and then GetMessages. It also derives a ChatState from the user's status and photo status, and a
 * one-second timer keeps the countdown bindings fresh. Sending, liking, opening settings and
 * moving to the next chat each ignore a new call while the previous one is still running. The
 * State subscriptions exist only between OnAppearing and OnDisappearing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Seldania
{
	public class ChatViewModel : BaseViewModel
	{
		/// <summary>
		/// Number of messages in the first tail page and in each older page after it.
		/// </summary>
		private const int PAGE_SIZE = 10;
		/// <summary>
		/// Index in Chat.Messages of the oldest message given to the view so far. GetTailMessages
		/// sets it, and GetMessages moves it down toward 0.
		/// </summary>
		private int _tailStartIndex;

		private Chat _chat;
		private string _userName;
		private ImageSource _userPhoto;
		/// <summary>
		/// True while a GetUser call is running, so that a second LoadUserPhotoAsync returns at
		/// once instead of starting another request. HandleCurrentChatChanged clears it whenever
		/// the chat switches.
		/// </summary>
		private bool _loadingUserPhoto;
		private ChatState _chatState;
		private bool _like;
		private bool _isSending;
		/// <summary>
		/// Backing delegate for the custom ChatStateChanged accessors.
		/// </summary>
		private EventHandler _handlerChatStateChanged;
		private string _message;
		/// <summary>
		/// These flags make each action ignore a call that arrives while the previous one is still
		/// in progress.
		/// </summary>
		private volatile bool _executingSendMessage;
		private volatile bool _executingOpenSettings;
		private volatile bool _executingLike;
		private bool _isEndingChat;
		private volatile bool _executingNextChat;

		public ChatViewModel(INavigation navigation)
			: base(navigation)
		{
			Title = AppResources.Chat;

			ChatState = ChatState.Off;

			// CanExecuteSendMessageCommand is checked again only when ChangeCanExecute is called,
			// which happens when offline status changes and when the chat switches.
			SendMessageCommand = new Command(async () => await ExecuteSendMessageCommand(), CanExecuteSendMessageCommand);

			// Returning true keeps the timer running. Each tick makes the bindings read LeftTime
			// and IsFinalCountdown again, because both are computed from the clock.
			Device.StartTimer(new TimeSpan(0, 0, 1), () =>
			{
				NotifyPropertyChanged("LeftTime");
				NotifyPropertyChanged("IsFinalCountdown");

				return true;
			});
		}

		/// <summary>
		/// True only during the last hour before the current chat ends. With 59.5 minutes left it
		/// is true; with 60 or more minutes left it is false; once the time is zero or negative it
		/// is false again.
		/// </summary>
		public bool IsFinalCountdown
		{
			get
			{
				if (LeftTime.HasValue)
				{
					if (LeftTime.Value.TotalMinutes < 60)
					{
						return LeftTime.Value.TotalMinutes > 0;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Returns up to the last PAGE_SIZE messages and records where they begin. With 25 messages
		/// it skips 15, returns messages 15 to 24 and sets _tailStartIndex to 15. With 4 messages
		/// it returns all of them and sets the index to 0, so GetMessages then returns nothing.
		/// </summary>
		public IEnumerable<ChatMessage> GetTailMessages()
		{
			if (Chat == null || Chat.Messages.Count == 0)
			{
				return new ChatMessage[0];
			}

			var messages = Chat.Messages.Skip(Math.Max(0, Chat.Messages.Count() - PAGE_SIZE));
			_tailStartIndex = Chat.Messages.Count - messages.Count();

			return messages;
		}

		/// <summary>
		/// Pages backward from _tailStartIndex, PAGE_SIZE at a time, in original order. From 15 it
		/// returns messages 5 to 14, then 0 to 4, then nothing. GetTailMessages must run first to
		/// set the start.
		/// </summary>
		public IEnumerable<ChatMessage> GetMessages(ChatMessage until)
		{
			if (Chat == null || Chat.Messages.Count == 0 || _tailStartIndex == 0)
			{
				return new ChatMessage[0];
			}

			var messages = new List<ChatMessage>();
			// Walking backward while inserting at the front keeps each page in chronological
			// order.
			while (_tailStartIndex > 0 && messages.Count < PAGE_SIZE)
			{
				_tailStartIndex--;
				messages.Insert(0, Chat.Messages[_tailStartIndex]);
			}

			return messages;
		}

		/// <summary>
		/// ToList gives handlers a fixed list instead of a lazy query over the live message
		/// collection.
		/// </summary>
		protected void NotifyAddMessages(IEnumerable<ChatMessage> messages)
		{
			if (AddMessages != null)
			{
				AddMessages(this, new MessagesAddedEventArgs { Messages = messages.ToList() });
			}
		}

		public void NotifyClearMessages()
		{
			if (ClearMessages != null)
			{
				ClearMessages(this, EventArgs.Empty);
			}
		}

		public event EventHandler<MessagesAddedEventArgs> AddMessages;
		public event EventHandler ClearMessages;

		public Chat Chat
		{
			get { return _chat; }
			// Unregistering must happen before _chat is overwritten; otherwise the old chat would
			// keep raising events into this view model. After the switch, every property derived
			// from Chat is announced again.
			set
			{
				if (Equals(value, _chat))
				{
					return;
				}

				UnregisterChatEvents();

				_chat = value;
				// The old chat's photo goes with it, so the new chat loads its own.
				UserPhoto = null;

				RegisterChatEvents();

				NotifyPropertyChanged("Chat");
				NotifyPropertyChanged("IsLikeVisible");
				NotifyPropertyChanged("IsNextVisible");
				NotifyPropertyChanged("IsMessageEntryEnabled");
				NotifyPropertyChanged("IsChatActive");
				NotifyPropertyChanged("EndChatMessage");
			}
		}

		private void RegisterChatEvents()
		{
			if (_chat != null)
			{
				_chat.PropertyChanged += HandleChatPropertyChanged;
				_chat.MessagesAdded += HandleMessagesChanged;
			}
		}

		private void UnregisterChatEvents()
		{
			if (_chat != null)
			{
				_chat.PropertyChanged -= HandleChatPropertyChanged;
				_chat.MessagesAdded -= HandleMessagesChanged;
			}
		}

		public string UserName
		{
			get { return _userName; }
			set
			{
				if (Equals(value, _userName))
				{
					return;
				}

				_userName = value;

				NotifyPropertyChanged("UserName");
			}
		}

		public ImageSource UserPhoto
		{
			get { return _userPhoto; }
			// There is no equality check, so setting null again still raises all three notices.
			// IsLikeVisible is included because it depends on IsUserPhotoVisible.
			set
			{
				_userPhoto = value;

				NotifyPropertyChanged("UserPhoto");
				NotifyPropertyChanged("IsUserPhotoVisible");
				NotifyPropertyChanged("IsLikeVisible");
			}
		}

		/// <summary>
		/// Loads the partner's photo only when none is held and no load is already running. A
		/// failed GetUser call is logged and leaves UserPhoto null, so a later call can try again.
		/// </summary>
		private async Task LoadUserPhotoAsync()
		{
			if (Chat == null)
			{
				UserPhoto = null;
			}
			else if (UserPhoto == null)
			{
				if (_loadingUserPhoto)
				{
					return;
				}

				JsonUser user = null;

				try
				{
					_loadingUserPhoto = true;

					user = await App.ServiceLocator.Api.GetUser(Chat.UserId);
				}
				catch (Exception ex)
				{
					App.ServiceLocator.Logger.LogException(ex, "ChatViewModel.LoadUserPhotoAsync");
				}

				if (user != null)
				{
					UserPhoto = new ImageSourceConverter().Convert(user.Photo, null, null, null) as ImageSource;
				}

				_loadingUserPhoto = false;
			}
		}

		public string EndChatMessage
		{
			get
			{
				return String.Format(AppResources.YouCanEnd, Chat == null ? AppResources.TheUser : Chat.UserName);
			}
		}

		public bool IsNextVisible
		{
			get
			{
				// The Next button is offered only while this chat is still the one State reports
				// as current.
				return Chat != null && Equals(Chat, State.CurrentChat) && Chat.IsNextEnabled;
			}
		}

		public bool IsLikeVisible
		{
			get
			{
				// Like and the photo exclude each other: once the partner is revealed and the
				// photo has loaded, the like button hides.
				return Chat != null && !IsUserPhotoVisible && Chat.IsLikeEnabled;
			}
		}

		public bool IsUserPhotoVisible
		{
			get { return Chat != null && Chat.IsRevealed && UserPhoto != null; }
		}

		public ChatState ChatState
		{
			get { return _chatState; }
			set
			{
				if (Equals(value, _chatState))
				{
					return;
				}

				_chatState = value;

				// Leaving the Chat state discards any unsent text in Message.
				if (_chatState != ChatState.Chat)
				{
					Message = null;
				}

				NotifyPropertyChanged("ChatState");
				NotifyChatStateChanged();
			}
		}

		public bool Like
		{
			get { return _like; }
			set
			{
				if (Equals(value, _like))
				{
					return;
				}

				_like = value;

				NotifyPropertyChanged("Like");
			}
		}

		public bool IsSending
		{
			get { return _isSending; }
			set
			{
				if (Equals(value, _isSending))
				{
					return;
				}

				_isSending = value;

				NotifyPropertyChanged("IsSending");
				NotifyPropertyChanged("IsMessageEntryEnabled");
			}
		}

		public bool IsMessageEntryEnabled
		{
			get { return Chat != null && !IsSending; }
		}

		public bool IsChatActive
		{
			get { return Chat != null; }
		}

		/// <summary>
		/// The checks run in priority order. No user gives Off. Matching gives Chat or Wait,
		/// depending on whether a chat is attached. Disabled wins over app expiry, and expiry wins
		/// over photo problems. For any other status the current state is left as it is.
		/// </summary>
		private void RefreshChatState()
		{
			if (State.User == null)
			{
				ChatState = ChatState.Off;
				return;
			}

			if (State.User.Status == UserStatus.Matching)
			{
				ChatState = Chat == null ? ChatState.Wait : ChatState.Chat;
				return;
			}

			if (State.User.Status == UserStatus.Disabled)
			{
				ChatState = ChatState.Disableduser;
				return;
			}

			if (App.ServiceLocator.Configuration.IsAppExpired)
			{
				ChatState = ChatState.ExpiredApp;
				return;
			}

			if (State.User.Status == UserStatus.MatchRequested || State.User.Status == UserStatus.Idle)
			{
				if (State.User.PhotoStatus == UserPhotoStatus.Missing)
				{
					ChatState = ChatState.MissingPhoto;
					return;
				}

				if (State.User.PhotoStatus == UserPhotoStatus.NotApproved)
				{
					ChatState = ChatState.NotApprovedPhoto;
					return;
				}

				ChatState = ChatState.Wait;
			}
		}

		public event EventHandler ChatStateChanged
		{
			add
			{
				// A new handler is called immediately, so a subscriber starts with the current
				// state instead of waiting for the next change.
				_handlerChatStateChanged += value;

				if (value != null)
				{
					value(this, EventArgs.Empty);
				}
			}
			remove { _handlerChatStateChanged -= value; }
		}

		protected void NotifyChatStateChanged()
		{
			if (_handlerChatStateChanged != null)
			{
				_handlerChatStateChanged(this, EventArgs.Empty);
			}
		}

		public override async Task OnAppearing()
		{
			await base.OnAppearing();

			// OnDisappearing detached the chat; the same chat coming back does not attach it again.
			RegisterChatEvents();
			// These are removed in OnDisappearing, so State changes that happen while the page is
			// hidden are not applied here.
			State.IsOfflineChanged += HandleIsOfflineChanged;
			State.CurrentChatChanged += HandleCurrentChatChanged;
			State.UserStatusChanged += HandleUserStatusChanged;
		}

		public override async Task OnDisappearing()
		{
			await base.OnDisappearing();

			State.IsOfflineChanged -= HandleIsOfflineChanged;
			State.CurrentChatChanged -= HandleCurrentChatChanged;
			State.UserStatusChanged -= HandleUserStatusChanged;
			UnregisterChatEvents();
		}

		private void HandleIsOfflineChanged(object sender, EventArgs e)
		{
			// Offline status feeds CanExecuteSendMessageCommand; the refresh is dispatched to the
			// UI thread.
			App.UIDispatcher.Dispatch(() => SendMessageCommand.ChangeCanExecute());
		}

		private void HandleUserStatusChanged(object sender, EventArgs e)
		{
			//Workaround
			if (State.User != null && State.User.Status == UserStatus.Matching && Chat == null)
			{
				// RefreshChatState would give Wait in this case. HandleCurrentChatChanged
				// refreshes the state later, once Chat is set.
				return;
			}

			App.UIDispatcher.Dispatch(() => RefreshChatState());
		}

		/// <summary>
		/// Clears the view, attaches State.CurrentChat, sends its tail as the first page and marks
		/// the newest shown message as read. The clear has to come first, or the previous chat's
		/// messages would stay on screen.
		/// </summary>
		private void HandleCurrentChatChanged(object sender, EventArgs e)
		{
			NotifyClearMessages();

			Chat = State.CurrentChat;

			if (Chat != null)
			{
				var messages = GetTailMessages();
				Chat.ReadMessage(messages.LastOrDefault());

				NotifyAddMessages(messages);

				Like = Chat.IsMeRevealed;
			}
			else
			{
				Like = false;
			}

			// Reset so that a load still running for the previous chat does not block the photo
			// load for the new one.
			_loadingUserPhoto = false;
			
			LoadUserPhotoAsync();

			App.UIDispatcher.Dispatch(() => RefreshChatState());
			App.UIDispatcher.Dispatch(() => SendMessageCommand.ChangeCanExecute());
		}

		/// <summary>
		/// Passes the chat's own changes on to the derived bindings. When IsRevealed turns true,
		/// the partner's photo load starts.
		/// </summary>
		private void HandleChatPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsLikeEnabled")
			{
				NotifyPropertyChanged("IsLikeVisible");
			}

			if (e.PropertyName == "IsNextEnabled")
			{
				NotifyPropertyChanged("IsNextVisible");
			}

			if (e.PropertyName == "IsMeRevealed")
			{
				Like = ((Chat)sender).IsMeRevealed;
			}

			if (e.PropertyName == "IsRevealed" && ((Chat)sender).IsRevealed)
			{
				LoadUserPhotoAsync();
			}
		}

		/// <summary>
		/// Passes new messages to the view, and marks the newest one as read only while the page is
		/// visible. Messages that arrive while the page is hidden therefore stay unread.
		/// </summary>
		public void HandleMessagesChanged(object sender, MessagesAddedEventArgs e)
		{
			var newMessages = e.Messages;
			NotifyAddMessages(newMessages);

			if (IsVisible)
			{
				((Chat)sender).ReadMessage(newMessages.LastOrDefault());
			}
		}

		public IState State
		{
			get { return App.ServiceLocator.State; }
		}

		public string Message
		{
			get { return _message; }
			set
			{
				if (Equals(value, _message))
				{
					return;
				}

				_message = value;

				NotifyPropertyChanged("Message");
			}
		}

		public TimeSpan? LeftTime
		{
			get
			{
				if (State.CurrentChat != null)
				{
					// Negative once the end time has passed. It is computed from State.CurrentChat
					// rather than from Chat.
					return State.CurrentChat.EndTimeUtc - DateTime.UtcNow;
				}

				return null;
			}
		}

		public Command SendMessageCommand { get; private set; }

		private bool CanExecuteSendMessageCommand()
		{
			if (Chat == null || State.IsOffline)
			{
				return false;
			}

			return true;
		}

		public event EventHandler MessageEntryClearRequest;

		protected void ClearMessageEntry()
		{
			if (MessageEntryClearRequest != null)
			{
				MessageEntryClearRequest(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Checks the reentry guard, then the consecutive-message limit, then sends. With a limit
		/// of 5 and 4 messages already sent in a row, the user is asked to confirm; at 5 the send
		/// is refused with an alert. Text that is empty or only whitespace is never sent.
		/// </summary>
		protected async Task ExecuteSendMessageCommand()
		{
			if (_executingSendMessage)
			{
				return;
			}
			_executingSendMessage = true;

			try
			{
				var chat = State.CurrentChat;
				if (chat == null)
				{
					return;
				}

				var maxMessages = App.ServiceLocator.Configuration.MaxConsecutiveSentMessages;

				if (chat.ConsecutiveSentMessageCount == maxMessages - 1)
				{
#pragma warning disable 4014 //Intenzionalmente non attendo

					var proceed = await App.Instance.MainPage.DisplayAlert(
						AppResources.TitleTooManyMessages,
						String.Format(AppResources.MessageAlmostTooManyMessages, maxMessages, Chat.UserName),
						AppResources.Yes, AppResources.No);

					if (!proceed)
					{
						return;
					}
				}

				if (chat.ConsecutiveSentMessageCount == maxMessages)
				{
					App.UIDispatcher.DisplayAlert(
						AppResources.TitleTooManyMessages,
						String.Format(AppResources.MessageTooManyMessages, maxMessages, Chat.UserName),
						AppResources.Ok, null);
					
					return;
				}

				if (String.IsNullOrWhiteSpace(Message))
				{
					return;
				}

				IsSending = true;

				// The text is captured before the entry is cleared, so it can be put back if the
				// send fails.
				var message = Message;

				try
				{
					ClearMessageEntry();

					var serverState = await App.ServiceLocator.Api.SendMessage(chat.Id, message, State.ToJson());
					// The send call returns the server's state, and applying it updates the chat
					// and its messages.
					await App.ServiceLocator.State.Update(serverState, false);
				}
				catch (ApiException ex)
				{
					// The text is put back only if the user has not typed something new in the
					// meantime.
					if (String.IsNullOrEmpty(Message))
					{
						Message = message;
					}
					
					// 403 Forbidden is shown as a blocked chat and 406 Not Acceptable as the
					// server's message limit; any other status gets the generic error.
					if (ex.HttpStatusCode == System.Net.HttpStatusCode.Forbidden)
					{
						App.UIDispatcher.DisplayAlert(AppResources.TitleChatBlocked, AppResources.MessageChatBlocked, AppResources.Ok, null);
					}
					else if (ex.HttpStatusCode == System.Net.HttpStatusCode.NotAcceptable)
					{
						App.UIDispatcher.DisplayAlert(
							AppResources.TitleTooManyMessages,
							String.Format(AppResources.MessageTooManyMessages, maxMessages, Chat.UserName),
							AppResources.Ok, null);
					}
					else
					{
						App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageCannotSendMessage, AppResources.Ok, null);
					}
				}
				catch (Exception ex)
				{
					if (String.IsNullOrEmpty(Message))
					{
						Message = message;
					}
					
					App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageCannotSendMessage, AppResources.Ok, null);
					App.ServiceLocator.Logger.LogException(ex, "ChatViewModel.ExecuteSendMessageCommand");
				}
				finally
				{
					IsSending = false;
				}

#pragma warning restore 4014
			}
			finally
			{
				_executingSendMessage = false;
			}
		}

		public async Task OpenSettings()
		{
			// Settings.IsActive also prevents pushing a second settings page while one is already
			// open.
			if (_executingOpenSettings || Settings.IsActive)
			{
				return;
			}
			_executingOpenSettings = true;

			try
			{
				await _navigation.PushAsync(new Settings());
			}
			catch (Exception ex)
			{
				App.ServiceLocator.Logger.LogException(ex, "ChatViewModel.OpenSettings");
			}
			finally
			{
				_executingOpenSettings = false;
			}
		}

		/// <summary>
		/// Sets Like before the Reveal call finishes and returns true right away. If the call
		/// fails, the continuation turns Like back off; if it succeeds, a sync is queued. A false
		/// result means no request was started.
		/// </summary>
		public bool TryLike()
		{
			if (_executingLike)
			{
				return false;
			}
			_executingLike = true;

			try
			{
				// A like is refused for a closed chat or when the user has already revealed
				// themselves.
				if (Chat == null || !Chat.IsOpen || Chat.IsMeRevealed)
				{
					return false;
				}

				Like = true;

				App.ServiceLocator.Api.Reveal(Chat.Id).ContinueWith(t =>
				{
					if (t.Exception == null)
					{
						App.Instance.QueueSync();
					}
					else
					{
						Like = false;
						App.ServiceLocator.Logger.LogException(t.Exception, "ChatViewModel.TryLike.Reveal");
					}
				});

				return true;
			}
			catch (Exception ex)
			{
				App.ServiceLocator.Logger.LogException(ex, "ChatViewModel.TryLike");
				return false;
			}
			finally
			{
				// The guard covers only the synchronous part, so it is released before Reveal
				// completes.
				_executingLike = false;
			}
		}

		public bool IsEndingChat
		{
			get { return _isEndingChat; }
			set
			{
				if (Equals(value, _isEndingChat))
				{
					return;
				}

				_isEndingChat = value;

				NotifyPropertyChanged("IsEndingChat");
			}
		}

		/// <summary>
		/// Asks the server to end the current chat. IsEndingChat stays true until the Next call
		/// finishes; success queues a sync and failure shows an alert.
		/// </summary>
		public void NextChat()
		{
			if (_executingNextChat)
			{
				return;
			}
			_executingNextChat = true;

			try
			{
				if (Chat == null || !Chat.IsNextEnabled)
				{
					return;
				}

				IsEndingChat = true;

				App.ServiceLocator.Api.Next(Chat.Id).ContinueWith(t =>
				{
					IsEndingChat = false;

					if (t.Exception == null)
					{
						App.Instance.QueueSync();
					}
					else
					{
						App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorCannotEndChat, AppResources.Ok, null);
						App.ServiceLocator.Logger.LogException(t.Exception, "ChatViewModel.Next");
					}
				});
			}
			catch (Exception ex)
			{
				// Reached only if starting the call throws synchronously, so the flag the
				// continuation would have reset is reset here.
				IsEndingChat = false;
				App.UIDispatcher.DisplayAlert(AppResources.Error, AppResources.MessageErrorCannotEndChat, AppResources.Ok, null);
				App.ServiceLocator.Logger.LogException(ex, "ChatViewModel.Next");
			}
			finally
			{
				_executingNextChat = false;
			}
		}
	}
}
