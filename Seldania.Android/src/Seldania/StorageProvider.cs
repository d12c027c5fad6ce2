/*
 * Stores each user's chat messages on disk as one JSON object per line, with one file per chat
 * under the personal folder. Saving appends lines, and loading reads the whole file and
 * deserializes each line, logging and skipping any line that fails. One static lock serializes
 * directory creation, reads and appends across all instances. Exceptions are caught and logged, so
 * callers get an empty or partial list rather than an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.StorageProvider))]
namespace Seldania
{
	public class StorageProvider : IStorage
	{
		private static readonly object _lock = new object();

		string GetFilePath(string userId, string chatId)
		{
			// The resulting path is personal/userId/chats/1/chatId, and the directory is created
			// on first use.
			var directory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), userId, "chats", "1");

			if (!Directory.Exists(directory))
			{
				// Existence is tested again inside the lock so that only one thread goes on to
				// create the directory.
				lock (_lock)
				{
					if (!Directory.Exists(directory))
					{
						Directory.CreateDirectory(directory);
					}
				}
			}

			return Path.Combine(directory, chatId);
		}

		private static JsonSerializerSettings _settings = new JsonSerializerSettings
		{
			DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
			Formatting = Newtonsoft.Json.Formatting.None,
			StringEscapeHandling = StringEscapeHandling.Default,
			NullValueHandling = NullValueHandling.Ignore
		};

		public List<ChatMessage> LoadChatMessages(Chat chat, User user)
		{
			var list = new List<ChatMessage>();

			if (chat is null || user is null)
			{
				return list;
			}

			try
			{
				var filePath = GetFilePath(user.Id, chat.Id);

				if(!File.Exists(filePath))
				{
					return list;
				}

				string contents = null;  
				lock (_lock)
				{
					contents = File.ReadAllText(filePath, Encoding.UTF8);					
				}
				if (!string.IsNullOrWhiteSpace(contents))
				{
					// Newline separates records, and RemoveEmptyEntries drops blank lines. This
					// relies on Formatting.None keeping each serialized message on a single line.
					var jsonMessages = contents.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);	

					foreach (var jsonMessage in jsonMessages)
					{
						try
						{
							var message = JsonConvert.DeserializeObject<ChatMessage>(jsonMessage, _settings);
							list.Add(message);
						}
						catch (Exception ex)
						{
							App.ServiceLocator.Logger.LogException(ex, nameof(StorageProvider) + "." + nameof(LoadChatMessages) + ".2");
						}
					}
				}
			}
			catch (Exception ex)
			{
				App.ServiceLocator.Logger.LogException(ex, nameof(StorageProvider) + "." + nameof(LoadChatMessages));
			}

			return list;
		}

		public void SaveChatMessages(string userId, List<ChatMessage> messages)
		{
			if(messages is null || messages.Count == 0)
			{
				return;
			}

			try
			{
				// Every message is appended to the file of the first message's ChatId, so a batch
				// should belong to one chat.
				var filePath = GetFilePath(userId, messages[0].ChatId);

				var jsonMessages = new StringBuilder();

				foreach (var message in messages)
				{
					var json = JsonConvert.SerializeObject(message, _settings);

					jsonMessages.Append(json);
					jsonMessages.Append('\n');
				}

				lock (_lock)
				{
					File.AppendAllText(filePath, jsonMessages.ToString(), Encoding.UTF8);
				}
			}
			catch (Exception ex)
			{
				App.ServiceLocator.Logger.LogException(ex, nameof(StorageProvider) + "." + nameof(SaveChatMessages));
			}
		}
	}
}
