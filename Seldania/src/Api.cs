/*
 * Client for the server's REST endpoints, built on the HTTP client, secure store, app state and
 * logger taken from the service locator. Login state lives only in the HTTP client's AccessToken.
 * Init restores it from the secure store, and Login, VerifyMyUser, UpdateMyUserPassword and Logout
 * each save or delete the token and pass it through OnUpdateToken, which raises the change
 * notifications. Sync, SendMessage, Next and Reveal also set State.IsOffline, and CreateMyUser,
 * UpdateMyUser and GetMyUser keep State.CachedMyUser current. GetArticleUrl and GetSearchStatusUrl
 * only build addresses on BaseUrl and make no request.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace Seldania
{
        public class Api : Initializable, IApi
        {
                /// <summary>
                /// Fifteen seconds, passed only by Login, GetConfiguration and Sync; the other
                /// calls give the HTTP client no timeout.
                /// </summary>
                static TimeSpan TIMEOUT = new TimeSpan(0, 0, 15);

                /// <summary>
                /// Maps the running device to ClientPlatform (iOS, Android, or Other for anything
                /// else) and returns it as a number for the platform query parameter.
                /// </summary>
                int GetClientPlatform()
                {
                        return (int)Device.OnPlatform<ClientPlatform>(ClientPlatform.iOS, ClientPlatform.Android, ClientPlatform.Other);
                }

                public string GetVersion()
                {
                        return _serviceLocator.Platform.GetBuildNumber();
                }

                /// <summary>
                /// Restores any saved session by passing the stored token through OnUpdateToken, so
                /// a blank or missing token leaves the client logged out.
                /// </summary>
                public override void Init(IServiceLocator serviceLocator)
                {
                        base.Init(serviceLocator);

                        OnUpdateToken(_serviceLocator.SecureStore.GetToken());
                }

                public event EventHandler IsLoggedChanged;

                protected void NotifyIsLoggedChanged()
                {
                        if (IsLoggedChanged != null)
                        {
                                IsLoggedChanged(this, EventArgs.Empty);
                        }
                }

                /// <summary>
                /// Blank or whitespace tokens become null, so they count as logged out. Both
                /// notifications fire only when IsLogged actually flips, PropertyChanged first. For
                /// example, a logged-in client given "  " gets AccessToken null, IsLogged goes from
                /// true to false, and two events fire; a new non-empty token while already logged
                /// in fires nothing.
                /// </summary>
                void OnUpdateToken(string token)
                {
                        // Read before the assignment because IsLogged is computed from AccessToken
                        // and could not give the old value afterwards.
                        var oldValue = IsLogged;
                        _serviceLocator.Http.AccessToken = String.IsNullOrWhiteSpace(token) ? null : token;

                        if (!Object.Equals(oldValue, IsLogged))
                        {
                                NotifyPropertyChanged("IsLogged");
                                NotifyIsLoggedChanged();
                        }
                }

                /// <summary>
                /// Not stored: true whenever the HTTP client holds a non-null access token, which
                /// OnUpdateToken never sets to a blank string.
                /// </summary>
                public bool IsLogged
                {
                        get
                        {
                                return _serviceLocator.Http.AccessToken != null;
                        }
                }

                /// <summary>
                /// Posts the credentials with the 15-second timeout and takes the session token
                /// from the returned configuration. A null configuration or token is still saved
                /// and applied, so a null response leaves the client logged out in memory instead
                /// of keeping an older session.
                /// </summary>
                public async Task<JsonConfiguration> Login(string email, string password)
                {
                        var resource = String.Format("/api/v1/login/?platform={0}&version={1}", GetClientPlatform(), GetVersion());

                        var configuration = await _serviceLocator.Http.PostAsync<JsonConfiguration>(resource, new { Email = email, Password = password }, TIMEOUT);

                        var token = configuration != null ? configuration.Token : null;
                        _serviceLocator.SecureStore.SaveToken(token);
                        OnUpdateToken(token);
                        return configuration;
                }

                /// <summary>
                /// Signs with "register" and the email. A non-empty result is taken as the new
                /// user's id, and the object with that id becomes the cached user; an empty or null
                /// result clears the cache.
                /// </summary>
                public async Task<string> CreateMyUser(JsonMyUser myUser)
                {
                        var signature = GetSignature("register", myUser.Email);
                        var result = await _serviceLocator.Http.PostAsync<string>("/api/v1/user/me/", myUser, null, signature);
                        if (!String.IsNullOrEmpty(result) && myUser != null)
                        {
                                myUser.Id = result;
                                _serviceLocator.State.CachedMyUser = myUser;
                        }
                        else
                        {
                                _serviceLocator.State.CachedMyUser = null;
                        }
                        return result;
                }

                public string GetSignature(string operation, string input)
                {
                        var ident = operation + Reverse(input).Replace("@", "@@");
                        var randId = new Random(DateTime.Now.Millisecond).Next(1, 10);
                        var randOp = (randId + 7) % 3;
                        return randId.ToString() + randOp.ToString() + _serviceLocator.SecureStore.GetHash(ident);
                }


                /// <summary>
                /// Reverses char by char, e.g. "abc" becomes "cba".
                /// </summary>
                string Reverse(string s)
                {
                        char[] charArray = s.ToCharArray();
                        Array.Reverse(charArray);
                        return new string(charArray);
                }

                /// <summary>
                /// Signs with "verify" and the user id, then handles the token as Login does: the
                /// returned token replaces the session, and a null response logs the client out in
                /// memory. No timeout is passed.
                /// </summary>
                public async Task<JsonConfiguration> VerifyMyUser(string userId)
                {
                        var signature = GetSignature("verify", userId);
                        var resource = String.Format("/api/v1/user/verify/?platform={0}&version={1}", GetClientPlatform(), GetVersion());
                        var configuration = await _serviceLocator.Http.PostAsync<JsonConfiguration>(resource, userId, null, signature);

                        var token = configuration != null ? configuration.Token : null;
                        _serviceLocator.SecureStore.SaveToken(token);
                        OnUpdateToken(token);
                        return configuration;
                }

                /// <summary>
                /// Sends neither a signature nor a timeout. The token in the returned configuration
                /// replaces the current one, so after a null response IsLogged is false.
                /// </summary>
                public async Task<JsonConfiguration> UpdateMyUserPassword(string userId, string oldPassword, string newPassword)
                {
                        var resource = String.Format("/api/v1/user/mypassword/?platform={0}&version={1}", GetClientPlatform(), GetVersion());
                        var configuration = await _serviceLocator.Http.PostAsync<JsonConfiguration>(resource, new { UserId = userId, OldPassword = oldPassword, NewPassword = newPassword });

                        var token = configuration != null ? configuration.Token : null;
                        _serviceLocator.SecureStore.SaveToken(token);
                        OnUpdateToken(token);
                        return configuration;
                }

                /// <summary>
                /// The email is URL-encoded into the query. Any failure is logged and answered with
                /// true, so a check that cannot complete lets the address through rather than
                /// rejecting it.
                /// </summary>
                public async Task<bool> IsEmailValid(string email)
                {
                        var resource = String.Format("/api/v1/validate-email/?email={0}", WebUtility.UrlEncode(email));
                        try
                        {
                                return await _serviceLocator.Http.GetAsync<bool>(resource);
                        }
                        catch (Exception ex)
                        {
                                _serviceLocator.Logger.LogException(ex, "Api.IsEmailValid");
                                return true;
                        }
                }

                /// <summary>
                /// Uses the same platform and version query as Login, with the 15-second timeout,
                /// and leaves the token alone.
                /// </summary>
                public async Task<JsonConfiguration> GetConfiguration()
                {
                        var resource = String.Format("/api/v1/configuration/?platform={0}&version={1}", GetClientPlatform(), GetVersion());
                        return await _serviceLocator.Http.GetAsync<JsonConfiguration>(resource, TIMEOUT);
                }

                /// <summary>
                /// Clears the local session before calling the server. The token is read first so
                /// it can still be sent with the logout request after DeleteToken and
                /// OnUpdateToken(null) have run. Every exception is logged and swallowed, so the
                /// returned task never faults.
                /// </summary>
                public async Task Logout()
                {
                        try
                        {
                                var token = _serviceLocator.SecureStore.GetToken();
                                _serviceLocator.SecureStore.DeleteToken();
                                OnUpdateToken(null);
                                await _serviceLocator.Http.GetAsync<object>("/api/v1/logout/", null, token);
                        }
                        catch (Exception ex)
                        {
                                _serviceLocator.Logger.LogException(ex, "Api.Logout");
                        }
                }

                public async Task ForgotPassword(string email)
                {
                        await _serviceLocator.Http.PostAsync<object>("/api/v1/forgot-password/", email);
                }

                /// <summary>
                /// Failures are logged through App.ServiceLocator and are not rethrown.
                /// </summary>
                public async Task RequestChat()
                {
                        try
                        {
                                await _serviceLocator.Http.GetAsync<object>("/api/v1/chat/request/");
                        }
                        catch (Exception ex)
                        {
                                App.ServiceLocator.Logger.LogException(ex, "Api.RequestChat");
                        }
                }

                /// <summary>
                /// Sends the client state, which is null by default, with the 15-second timeout. A
                /// WebException sets IsOffline to true, while success or any other exception sets
                /// it to false. Every exception is rethrown.
                /// </summary>
                public async Task<JsonServerState> Sync(JsonClientState state = null)
                {
                        try
                        {
                                var result = await _serviceLocator.Http.PostAsync<JsonServerState>("/api/v1/sync/", state, TIMEOUT);
                                _serviceLocator.State.IsOffline = false;
                                return result;
						}
						catch (WebException)
                        {
                                _serviceLocator.State.IsOffline = true;
                                throw;
                        }
                        catch
                        {
                                _serviceLocator.State.IsOffline = false;
								throw;
						}
                }

                public async Task UpdateMyUserPhoto(string photo)
                {
                        await _serviceLocator.Http.PostAsync<object>("/api/v1/user/myphoto/", photo);
                }

                /// <summary>
                /// Only a non-null server result replaces the cached user, so a null response keeps
                /// the previous cache. The object cached is the result, not the one sent.
                /// </summary>
                public async Task<JsonMyUser> UpdateMyUser(JsonMyUser myUser)
                {
                        var result = await _serviceLocator.Http.PutAsync<JsonMyUser>("/api/v1/user/me/", myUser);
                        if (result != null)
                        {
                                _serviceLocator.State.CachedMyUser = result;
                        }
                        return result;
                }

                /// <summary>
                /// Only deletes on the server; neither the token nor the cached user is cleared
                /// here.
                /// </summary>
                public async Task DeleteMyUser()
                {
                        await _serviceLocator.Http.DeleteAsync<object>("/api/v1/user/me/");
                }

                /// <summary>
                /// Follows the same caching rule as UpdateMyUser.
                /// </summary>
                public async Task<JsonMyUser> GetMyUser()
                {
                        var result = await _serviceLocator.Http.GetAsync<JsonMyUser>("/api/v1/user/me/");
                        if (result != null)
                        {
                                _serviceLocator.State.CachedMyUser = result;
                        }
                        return result;
                }

                /// <summary>
                /// The id goes into the path as given, without URL encoding, as it also does in
                /// Next, Reveal, ReportUser and BlockUser.
                /// </summary>
                public async Task<JsonUser> GetUser(string userId)
                {
                        return await _serviceLocator.Http.GetAsync<JsonUser>("/api/v1/user/" + userId + "/");
                }

                /// <summary>
                /// Puts the chat id, text and optional state into one body. IsOffline is set by the
                /// same rule as Sync, but no timeout is passed.
                /// </summary>
                public async Task<JsonServerState> SendMessage(string chatId, string message, JsonClientState state = null)
                {
                        try
                        {
                                var result = await _serviceLocator.Http.PostAsync<JsonServerState>("/api/v1/message/", new { ChatId = chatId, Text = message, State = state });
                                _serviceLocator.State.IsOffline = false;
                                return result;
                        }
                        catch (WebException)
                        {
                                _serviceLocator.State.IsOffline = true;
                                throw;
                        }
                        catch
                        {
                                _serviceLocator.State.IsOffline = false;
                                throw;
                        }
                }

                /// <summary>
                /// Sets IsOffline by the same rule as Sync and ignores the response body.
                /// </summary>
                public async Task Next(string chatId)
                {
                        try
                        {
                                await _serviceLocator.Http.GetAsync<object>("/api/v1/chat/" + chatId + "/next/");
                                _serviceLocator.State.IsOffline = false;
                        }
                        catch (WebException)
                        {
                                _serviceLocator.State.IsOffline = true;
                                throw;
                        }
                        catch
                        {
                                _serviceLocator.State.IsOffline = false;
                                throw;
                        }
                }

                public async Task Reveal(string chatId)
                {
                        try
                        {
                                await _serviceLocator.Http.GetAsync<object>("/api/v1/chat/" + chatId + "/reveal/");
                                _serviceLocator.State.IsOffline = false;
                        }
                        catch (WebException)
                        {
                                _serviceLocator.State.IsOffline = true;
                                throw;
                        }
                        catch
                        {
                                _serviceLocator.State.IsOffline = false;
                                throw;
                        }
                }

                /// <summary>
                /// The reason goes into the query as the enum's integer value.
                /// </summary>
                public async Task ReportUser(string userId, ReportReason reportReason)
                {
                        await _serviceLocator.Http.GetAsync<object>("/api/v1/user/" + userId + "/report/?reason=" + (int)reportReason);
                }

                public async Task BlockUser(string userId)
                {
                        await _serviceLocator.Http.GetAsync<object>("/api/v1/user/" + userId + "/block/");
                }

                public async Task<JsonChat[]> GetChats()
                {
                        return await _serviceLocator.Http.GetAsync<JsonChat[]>("/api/v1/chat/");
                }

                /// <summary>
                /// A null list is sent as an empty array and a null response becomes an empty
                /// array, so the method never returns null.
                /// </summary>
                public async Task<JsonUserPhoto[]> GetUserPhotos(System.Collections.Generic.IEnumerable<string> userIds)
                {
                        var ids = userIds == null ? new string[0] : userIds.ToArray();
                        return await _serviceLocator.Http.PostAsync<JsonUserPhoto[]>("/api/v1/user/photos/", ids) ?? new JsonUserPhoto[0];
                }

                /// <summary>
                /// With no id the plain quote endpoint is used; id 5 gives "/api/v1/quote/5/".
                /// </summary>
                public async Task<JsonDailyQuote> GetDailyQuote(int? id = null)
                {
                        var resource = id == null ? "/api/v1/quote/" : "/api/v1/quote/" + id + "/";
                        return await _serviceLocator.Http.GetAsync<JsonDailyQuote>(resource);
                }

                /// <summary>
                /// A null culture sends an empty culture parameter; otherwise the culture's name,
                /// e.g. "fr-FR", goes in unencoded.
                /// </summary>
                public async Task<JsonHome> GetHome(System.Globalization.CultureInfo culture)
                {
                        return await _serviceLocator.Http.GetAsync<JsonHome>("/api/v1/home/?culture=" + (culture == null ? "" : culture.Name));
                }

                /// <summary>
                /// A page of the server, opened in a web view: the same base address as the calls.
                /// </summary>
                string GetPageUrl(string page, string userId, System.Globalization.CultureInfo culture)
                {
                        // The user id is URL-encoded, with null sent as empty. The culture name
                        // goes in unencoded, also with null as empty. For example, page
                        // "articles", user "a b" and culture en-US give
                        // "{BaseUrl}/articles/?user=a+b&culture=en-US".
                        return String.Format("{0}/{1}/?user={2}&culture={3}", _serviceLocator.Http.BaseUrl, page, WebUtility.UrlEncode(userId ?? ""), culture == null ? "" : culture.Name);
                }

                public string GetArticleUrl(string userId, System.Globalization.CultureInfo culture, int? id = null)
                {
                        // Appends the id after the query, e.g. id 12 adds "&id=12"; with no id the
                        // address is left unchanged.
                        return GetPageUrl("articles", userId, culture) + (id == null ? "" : "&id=" + id);
                }

                public string GetSearchStatusUrl(string userId, System.Globalization.CultureInfo culture)
                {
                        return GetPageUrl("search-status", userId, culture);
                }
        }
}
