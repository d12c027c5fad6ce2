using System;
using System.Threading.Tasks;

namespace Seldania
{
        /// <summary>
        /// Client-side contract for all server operations; implementations must raise
        /// IsLoggedChanged whenever IsLogged flips.
        /// </summary>
        public interface IApi : IInitializable
        {
                bool IsLogged { get; }

                event EventHandler IsLoggedChanged;

                /// <summary>
                /// Returns the configuration containing the session token; a null result leaves the
                /// client logged out.
                /// </summary>
                Task<JsonConfiguration> Login(string email, string password);

                Task<string> CreateMyUser(JsonMyUser myUser);

                /// <summary>
                /// Exchanges a registered user id for a session, as Login does.
                /// </summary>
                Task<JsonConfiguration> VerifyMyUser(string userId);

                Task<JsonConfiguration> UpdateMyUserPassword(string userId, string oldPassword, string newPassword);

                Task<bool> IsEmailValid(string email);

                Task<JsonConfiguration> GetConfiguration();

                Task Logout();

                Task ForgotPassword(string email);

                Task UpdateMyUserPhoto(string photo);

                Task<JsonMyUser> UpdateMyUser(JsonMyUser user);

                Task DeleteMyUser();

                Task<JsonMyUser> GetMyUser();

                Task<JsonUser> GetUser(string userId);

                Task RequestChat();

                /// <summary>
                /// The state is optional; passing null means no delivery cursors are reported.
                /// </summary>
                Task<JsonServerState> Sync(JsonClientState state = null);

                Task<JsonServerState> SendMessage(string chatId, string message, JsonClientState state = null);

                Task Next(string chatId);

                Task Reveal(string chatId);

                Task ReportUser(string userId, ReportReason reason);

                Task BlockUser(string userId);

                Task<JsonChat[]> GetChats();

                /// <summary>
                /// The photos of these users, of those the caller has chatted with; a photo is
                /// null while it is hidden.
                /// </summary>
                Task<JsonUserPhoto[]> GetUserPhotos(System.Collections.Generic.IEnumerable<string> userIds);

                /// <summary>
                /// The day's quote, or the one with that id.
                /// </summary>
                Task<JsonDailyQuote> GetDailyQuote(int? id = null);

                /// <summary>
                /// The day's quote and the current article, in the culture's language where there
                /// is one.
                /// </summary>
                Task<JsonHome> GetHome(System.Globalization.CultureInfo culture);

                /// <summary>
                /// The address of the article page (the current article when id is null).
                /// </summary>
                string GetArticleUrl(string userId, System.Globalization.CultureInfo culture, int? id = null);

                /// <summary>
                /// The address of the page that tells how the user's search is going.
                /// </summary>
                string GetSearchStatusUrl(string userId, System.Globalization.CultureInfo culture);

                string GetVersion();
        }
}
