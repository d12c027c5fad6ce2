/*
 * Keeps the bound list of chat summaries in step with the stored chats and with incoming messages.
 * OnAppearing hooks state changes, repository changes and new messages, and state and repository
 * changes each start RefreshAsync. That call merges the stored chats into the list on the main
 * thread, then asks the server for chats and for missing user photos. Static flags, shared by all
 * instances, stop repeated server loads within one appearance. OnDisappearing unhooks the
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;

namespace Seldania
{
	public class ChatListViewModel : BaseViewModel
	{
		static string _lastLoadedChatsUserId;
		static volatile bool _loadingChats;
		static volatile bool _loadedUserPhotos;

		public ChatListViewModel()
		{
			ChatSummaries = new ObservableCollectionEx<ChatSummary>();
			// Stays busy until the first refresh has filled the list.
			IsBusy = true;
		}

		public ObservableCollectionEx<ChatSummary> ChatSummaries { get; private set; }

		Task RefreshAsync()
		{
			Helper.TRACE_START("ChatListViewModel.RefreshAsync");

			return Task.Run(async () =>
			{
				// The list is bound to the screen, so it changes on the main thread.
				await Device.InvokeOnMainThreadAsync(UpdateAndSortChats);
				IsBusy = false;
				LoadChats();
				LoadUserPhotos();
				Helper.TRACE_END("ChatListViewModel.RefreshAsync");
			});
		}

		/// <summary>
		/// Merges in place instead of rebuilding, so the bound list only sees the changes. The list
		/// starts at narrowIndex and walks the stored chats in their order. For example, with the
		/// list [A,B] and stored chats [C,A,B], C is not at slot 0, so it is inserted there, giving
		/// [C,A,B]. Then A matches slot 1 with the same date, and the counts are equal (3 and 3),
		/// so the walk stops.
		/// </summary>
		void UpdateAndSortChats()
		{
			var chats = Repository.Chats.GetAll(State.User.Id);

			if (ChatSummaries.Count == 0)
			{
				lock (ChatSummaries)
					ChatSummaries.Reset(chats.Select(x => new ChatSummary(x)));

				return;
			}

			// Remove old chats
			for (int i = 0; i < ChatSummaries.Count;)
			{
				if (Repository.Chats.Contains(ChatSummaries[i].Chat.Id))
				{
					i++;
					continue;
				}

				lock (ChatSummaries)
					ChatSummaries.RemoveAt(i);
			}

			// Bubble up new chats
			int narrowIndex = 0;

			foreach (var chat in chats)
			{
				bool isMatch = ChatSummaries.Count > narrowIndex && ChatSummaries[narrowIndex].Chat.Id == chat.Id;
				bool isSameLastMessageDateUtc = ChatSummaries.Count > narrowIndex && ChatSummaries[narrowIndex].LastMessageDateUtc == chat.LastMessageDateUtc;

				if (isMatch)
				{
					if (!isSameLastMessageDateUtc)
					{
						ChatSummaries[narrowIndex].LastMessageDateUtc = chat.LastMessageDateUtc;
						narrowIndex++;
						continue;
					}

					// A matching slot with an unchanged date ends the walk when the counts agree;
					// otherwise the whole list is rebuilt.
					if (chats.Count() == ChatSummaries.Count)
						break;

					lock (ChatSummaries)
						ChatSummaries.Reset(chats.Select(x => new ChatSummary(x)));

					return;
				}

				int indexOf = IndexOf(chat.Id);
				// The clamp keeps Insert within the list's bounds.
				int wideIndex = Math.Min(narrowIndex, ChatSummaries.Count);

				if (indexOf == -1)
				{
					lock (ChatSummaries)
						ChatSummaries.Insert(wideIndex, new ChatSummary(chat));
				}
				else
				{
					lock (ChatSummaries)
					{
						var existingChat = ChatSummaries[indexOf];
						existingChat.LastMessageDateUtc = chat.LastMessageDateUtc;
						ChatSummaries.RemoveAt(indexOf);
						ChatSummaries.Insert(wideIndex, existingChat);
					}
				}

				narrowIndex++;
			}
		}

		/// <summary>
		/// Each message's chat goes to index 0 in turn, so after several messages the chat of the
		/// last one is on top.
		/// </summary>
		void MoveChatToTop(IEnumerable<ChatMessage> messages)
		{
			lock (ChatSummaries)
			{
				foreach (var message in messages)
				{
					int indexOf = IndexOf(message.ChatId);

					if (indexOf != -1)
						ChatSummaries.Move(indexOf, 0);
				}
			}
		}

		/// <summary>
		/// A linear search by chat id that returns -1 when the chat is absent.
		/// </summary>
		int IndexOf(string chatId)
		{
			for (int i = 0; i < ChatSummaries.Count; i++)
			{
				if (ChatSummaries[i].Chat.Id == chatId)
					return i;
			}

			return -1;
		}

		public override async Task OnAppearing()
		{
			await base.OnAppearing();
			// Each time the list is shown, the chats and the missing photos come from the server
			// once more (nothing else brings them into the repository).
			_lastLoadedChatsUserId = null;
			_loadedUserPhotos = false;
			// Removing before adding keeps a repeated OnAppearing from attaching the handler
			// twice.
			State.PropertyChanged -= HandleStatePropertyChanged;
			State.PropertyChanged += HandleStatePropertyChanged;
			ChatMessageManager.Subscribe(this, OnChatMessages);
			Repository.Chats.Changed -= HandleChatsChanged;
			Repository.Chats.Changed += HandleChatsChanged;
			RefreshAsync();
		}

		void OnChatMessages(IEnumerable<ChatMessage> messages)
		{
			Device.BeginInvokeOnMainThread(() => MoveChatToTop(messages));
		}

		public override async Task OnDisappearing()
		{
			await base.OnDisappearing();
			Repository.Chats.Changed -= HandleChatsChanged;
			State.PropertyChanged -= HandleStatePropertyChanged;
			ChatMessageManager.Unsubscribe(this);
		}

		void HandleStatePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			if (args.PropertyName == nameof(State.IsOffline) || args.PropertyName == nameof(State.IsServerDown))
			{
				Helper.TRACE("ChatListViewModel.HandleStatePropertyChanged", args.PropertyName);
				RefreshAsync();
			}
		}

		void HandleChatsChanged(object sender, EventArgs args)
		{
			Helper.TRACE("ChatListViewModel.HandleChatsChanged");
			RefreshAsync();
		}

		async void LoadChats()
		{
			// Skips the load if chats were already loaded for this user, a load is running, or the
			// app is offline or the server is down.
			if (object.Equals(_lastLoadedChatsUserId, State.User.Id) || _loadingChats || State.IsOffline || State.IsServerDown)
				return;

			Helper.TRACE_START("ChatListViewModel.LoadChats");

			try
			{
				_loadingChats = true;

				if (State.User != null)
				{
					var chats = await Api.GetChats();

					await Repository.Chats.InsertOrReplaceAllAsync(State.User.Id, chats);

					// Set only after a successful store, so after a failure the next refresh tries
					// the server again.
					_lastLoadedChatsUserId = State.User.Id;
				}

				Helper.TRACE_END("ChatListViewModel.LoadChats");
			}
			catch (Exception ex)
			{
				Logger.LogException(ex);
			}
			finally
			{
				_loadingChats = false;
			}
		}

		/// <summary>
		/// First fills every summary without a photo from the local photo store. Then, once per
		/// appearance, it asks the server for the users still missing a photo, stores each answer
		/// and sets it on the summaries.
		/// </summary>
		async void LoadUserPhotos()
		{
			IEnumerable<ChatSummary> summaries;

			// Copies the list under the lock, so the loops below work on a snapshot.
			lock (ChatSummaries)
				summaries = ChatSummaries.ToList();

			foreach (var summary in summaries)
			{
				if (summary.UserPhoto == null)
					summary.UserPhoto = Repository.Photos.Get(summary.Chat.UserId, UserPhotoSize.Small);
			}

			if (_loadedUserPhotos || !summaries.Any())
				return;

			if (State.IsOffline || State.IsServerDown)
				return;

			// Set before the request, so concurrent refreshes do not send a second request, and a
			// failed request waits for the next appearance.
			_loadedUserPhotos = true;

			var missingUserIds = summaries.Where(x => string.IsNullOrEmpty(x.UserPhoto))
									   .Select(x => x.Chat.UserId)
									   .Distinct()
									   .ToList();

			if (missingUserIds.Any())
			{
				try
				{
					var jsonPhotos = await Api.GetUserPhotos(missingUserIds);

					var newPhotos = new Dictionary<string, string>();

					foreach (var userId in missingUserIds)
					{
						// Users absent from the reply are stored and shown with a null photo.
						var photo = jsonPhotos.SingleOrDefault(x => x.UserId == userId)?.Photo;
						Repository.Photos.InsertOrReplace(userId, UserPhotoSize.Small, photo);
						newPhotos[userId] = photo;
					}

					foreach (var summary in summaries)
					{
						string photo;

						if (newPhotos.TryGetValue(summary.Chat.UserId, out photo))
							summary.UserPhoto = photo;
					}
				}
				catch (Exception ex)
				{
					Logger.LogException(ex);
				}
			}
		}
	}
}
