/*
 * An SQLite-backed IData registered with DependencyService. Every method uses the one connection
 * that Init sets, so Init must run before any query. A user's photo row holds both a small and a
 * full photo. A chat message is inserted only if no row has the same chat id, id and type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.Data))]
namespace Seldania
{
	/// <summary>
	/// The device's store of chats, messages, users and photos, in the SQLite database that the
	/// head's ISQLite opens. Init opens it (again, at each start of the app) and makes the tables.
	/// </summary>
	public class Data : IData
	{
		SQLiteConnection _connection;

		public IDataBag Bag { get; private set; }

		/// <summary>
		/// A semaphore of one serialises InsertOrIgnoreChatMessage, so one call's check and insert
		/// cannot interleave with another call's.
		/// </summary>
		SemaphoreSlim _semaphoreChatMessage = new SemaphoreSlim(1);

		public Data()
		{
			Bag = new DataBag();
		}

		public Task Init()
		{
			Helper.TRACE("Data.Init");
			// Closes any earlier connection before opening a new one.
			_connection?.Close();
			_connection = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
			_connection.CreateTable<Chat>();
			_connection.CreateTable<ChatMessage>();
			_connection.CreateTable<UserPhoto>();
			_connection.CreateTable<User>();
			return Task.FromResult(0);
		}

		public string GetUserPhoto(string userId, UserPhotoSize size)
		{
			// The filter runs in SQL; SingleOrDefault then throws if the user has more than one
			// row.
			var userPhoto = _connection.Table<UserPhoto>()
									   .Where(x => x.UserId == userId)
									   .ToList()
									   .SingleOrDefault(x => x.UserId == userId);

			if (userPhoto == null)
				return null;

			return size == UserPhotoSize.Small ? userPhoto.SmallPhoto : userPhoto.Photo;
		}

		public int InsertOrReplaceUserPhoto(string userId, UserPhotoSize size, string photo)
		{
			var userPhoto = _connection.Table<UserPhoto>()
									   .Where(x => x.UserId == userId)
									   .ToList()
									   .SingleOrDefault(x => x.UserId == userId);

			// Only the column for the requested size is set; the other keeps its stored value.
			if (userPhoto == null)
				userPhoto = new UserPhoto() { UserId = userId };

			if (size == UserPhotoSize.Small)
				userPhoto.SmallPhoto = photo;
			else
				userPhoto.Photo = photo;

			return _connection.InsertOrReplace(userPhoto);
		}

		public List<Chat> GetChats()
		{
			return _connection.Table<Chat>().ToList();
		}

		public int InsertOrReplaceChat(Chat chat)
		{
			return _connection.InsertOrReplace(chat);
		}

		public void UpdateUnreadMessageCount(string chatId, int count)
		{
			_connection.Execute("UPDATE Chat SET UnreadMessageCount = ? WHERE Id = ?",
								count,
								chatId);
		}

		public int DeleteChat(string chatId)
		{
			return _connection.Delete<Chat>(chatId);
		}

		public List<ChatMessage> GetChatMessages(string chatId, DateTime fromTime)
		{
			// Returns messages received at or after fromTime.
			return _connection.Table<ChatMessage>()
							  .Where(x => x.ChatId == chatId && x.ReceivedTimeUtc >= fromTime)
							  .ToList();
		}

		public int InsertOrIgnoreChatMessage(ChatMessage message)
		{
			_semaphoreChatMessage.Wait();

			try
			{
				_connection.BeginTransaction();

				var found = (from x in _connection.Table<ChatMessage>() where x.ChatId == message.ChatId && x.Id == message.Id && x.Type == message.Type select x).Count();

				if (found != 0)
				{
					_connection.Commit();
					return 0;
				}
				else
				{
					_connection.Insert(message);
					_connection.Commit();
					return 1;
				}
			}
			catch
			{
				// Rolls back only if a transaction is open, then rethrows the error.
				if (_connection.IsInTransaction)
					_connection.Rollback();

				throw;
			}
			finally
			{
				_semaphoreChatMessage.Release();
			}
		}

		public User GetUser(string userId)
		{
			return _connection.Table<User>().SingleOrDefault(x => x.Id == userId);
		}

		public int InsertOrReplaceUser(User user)
		{
			return _connection.InsertOrReplace(user);
		}
	}
}
