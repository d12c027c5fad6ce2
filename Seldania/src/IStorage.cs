/*
 * Loads stored messages for a chat and user, and saves a message list by user id.
 */
using System.Collections.Generic;
using Seldania;

public interface IStorage
{
	List<ChatMessage> LoadChatMessages(Chat chat, User user);
	void SaveChatMessages(string userId, List<ChatMessage> messages);
}
