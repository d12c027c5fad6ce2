/*
 * Asynchronous contract for every backend call: sign-in and password recovery, configuration
 * fetches, the chat cycle of requesting, messaging, syncing, revealing and moving on, reporting
 * and blocking users, and account management. Login, VerifyMyUser, UpdateMyUserPassword and
 * GetConfiguration all return a JsonConfiguration. SendMessage and Sync take an optional
 * JsonClientState, the type IState.ToJson produces, and return the JsonServerState that
 * IState.Update accepts.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Seldania
{
	public interface IApi : IInitializable, INotifyPropertyChanged
	{
		bool IsLogged { get; }
		event EventHandler IsLoggedChanged;

		Task<JsonConfiguration> Login(string email, string password);
		Task ForgotPassword(string email);

		Task<JsonConfiguration> GetConfiguration();

		Task Logout();

		Task RequestChat();

		Task<JsonServerState> SendMessage(string chatId, string message, JsonClientState state = null);

		Task<JsonServerState> Sync(JsonClientState state = null);

		Task<JsonUser> GetUser(string userId);

		Task ReportUser(string userId, ReportReason reason);

		Task BlockUser(string userId);

		Task Reveal(string chatId);

		Task Next(string chatId);

		Task<JsonChat[]> GetChats();

		Task<bool> IsEmailValid(string email);
		Task<string> CreateMyUser(JsonMyUser myUser);
		Task<JsonConfiguration> VerifyMyUser(string userId);
		Task<JsonMyUser> UpdateMyUser(JsonMyUser myUser);
		Task<JsonMyUser> GetMyUser();
		Task DeleteMyUser();

		Task<JsonConfiguration> UpdateMyUserPassword(string userId, string oldPassword, string newPassword);
		Task UpdateMyUserPhoto(string photo);
	}
}
