/*
 * Wraps the OneSignal push SDK as a dependency service. Start initialises the SDK once (not on
 * emulators), records the player id, and routes received and opened notifications into
 * ProcessNotification. A notification whose id has not been seen queues an app sync. An opened
 * notification also turns its additional data into a PushActionRequest on App. RegisterUser and
 * UnregisterUser set or delete the user-id tag and keep RegisteredUserId matching whether that
 * call threw. A bounded set of processed ids stops a notification that is both received and opened
 * from syncing twice.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using Org.Json;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.OneSignalService))]
namespace Seldania
{
    public class OneSignalService : Initializable, IOneSignal
    {
        /// <summary>
        /// Holds the ids of notifications that already queued a sync. MarkNotificationAsProcessed
        /// caps it at 1000 entries.
        /// </summary>
        private HashSet<string> _processedNotificationIds = new HashSet<string>();
        private bool _isInitialized;

        private IState State => _serviceLocator.State;

        public void Start()
        {
            // The flag is set before initialising, so a second Start call does nothing, even on an
            // emulator where the SDK is never initialised.
            if (!_isInitialized)
            {
                _isInitialized = true;

                if (!IsEmulator())
                {
                    // Registers the received and opened handlers. InFocusDisplaying(None) tells
                    // the SDK not to display notifications itself while the app is in the
                    // foreground.
                    OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
                        .HandleNotificationReceived(OnNotificationReceived)
                        .HandleNotificationOpened(OnNotificationOpened)
                        .InFocusDisplaying(OSInFocusDisplayOption.None)
                        .EndInit();

                    // The player id arrives later through this callback.
                    OneSignal.Current.IdsAvailable(OnOneSignalIdsAvailable);
                }
            }
        }

        /// <summary>
        /// This is null until the ids callback fires, and stays null when Start skipped
        /// initialisation on an emulator.
        /// </summary>
        public string PlayerId { get; private set; }
        public string RegisteredUserId { get; private set; }

        private void OnOneSignalIdsAvailable(string playerId, string googleRegistrationId)
        {
            Helper.TRACE("OneSignalService.OnOneSignalIdsAvailable", playerId);

            PlayerId = playerId;
        }

        private void OnNotificationReceived(OSNotification notification)
        {
            Helper.TRACE("OneSignalService.OnNotificationReceived");

            // A notification with a ping key in its additional data is skipped when received; only
            // opening it processes it.
            var ping = GetAdditionalData(notification, "ping");
            if (ping == null)
            {
                ProcessNotification(notification, false);
            }
        }

        private void OnNotificationOpened(OSNotificationOpenedResult result)
        {
            Helper.TRACE("OneSignalService.OnNotificationOpened");

            // A null result gives a null notification. That still queues a sync, because a missing
            // id counts as unprocessed, but it sets no push action.
            ProcessNotification(result?.notification, true);
        }

        private ChatMessage ParseChatMessage(OSNotification notification)
        {
            ChatMessage chatMessage = null;

            long msgId = 0;
            string msgText = null;
            string userId = null;
            string chatId = null;
            string status = null;
            DateTime msgDate = DateTime.UtcNow;
            var msgType = JsonChatMessageType.Text;

            var json = GetAdditionalData(notification, "m") as JSONObject;
            if (json != null)
            {
                msgId = json.IsNull("i") ? 0 : json.GetLong("i");
                msgText = json.IsNull("t") ? null : json.GetString("t");
                userId = json.IsNull("s") ? null : json.GetString("s");
                chatId = json.IsNull("c") ? null : json.GetString("c");
                msgType = (JsonChatMessageType)(json.IsNull("y") ? 0 : json.GetInt("y"));

                if (!json.IsNull("d"))
                {
                    try
                    {
                        msgDate = new DateTime(DateTime.Parse(json.GetString("d"), Globals.CULTURE_EN).Ticks, DateTimeKind.Utc);
                    }
                    catch
                    {
                        msgDate = DateTime.UtcNow;
                    }
                }
            }


            if (State.User != null && msgId > 0 && msgText != null && userId != null && chatId != null)
            {
                var type = ChatMessageType.Incoming;
                if (msgType == JsonChatMessageType.Text)
                {
                    type = object.Equals(userId, State.User.Id) ? ChatMessageType.Outcoming : ChatMessageType.Incoming;
                }
                else if (msgType == JsonChatMessageType.Like)
                {
                    type = ChatMessageType.Like;
                }
                else if (msgType == JsonChatMessageType.Liked)
                {
                    type = ChatMessageType.Liked;
                }

                chatMessage = new ChatMessage
                {
                    Id = msgId,
                    Text = msgText,
                    ChatId = chatId,
                    SentTimeUtc = msgDate,
                    Type = type
                };
            }

            return chatMessage;
        }

        private void ProcessNotification(OSNotification notification, bool isOpened)
        {
            Helper.TRACE("OneSignalService.ProcessNotification");

            try
            {
                // Receiving and then opening the same notification runs this twice. The id check
                // lets only the first pass queue a sync, while the opening pass still sets the
                // push action.
                if (!HasNotificationAlreadyBeenProcessed(notification))
                {
                    App.Instance.QueueSync();
                    MarkNotificationAsProcessed(notification);
                }

                // Each key is parsed in its own try block, so a bad value skips only that action.
                // When several keys are present, later blocks overwrite App.PushActionRequest, so
                // article beats subscribe, which beats quote, which beats chat id.
                if (isOpened)
                {
                    try
                    {
                        string chatId = GetAdditionalData(notification, "c")?.ToString();
                        if (chatId != null)
                        {
                            App.PushActionRequest = new PushActionRequest(PushAction.OpenChat, chatId);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "OneSignalService.ParseChatId");
                    }

                    try
                    {
                        object data = GetAdditionalData(notification, "quote");
                        if (data != null)
                        {
                            // Convert.ToInt32 throws on non-numeric text such as "abc". That is
                            // logged and leaves any earlier request in place.
                            var quoteId = Convert.ToInt32(data.ToString());
                            App.PushActionRequest = new PushActionRequest(PushAction.OpenQuote, quoteId);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "OneSignalService.ParseQuoteId");
                    }

                    try
                    {
                        object data = GetAdditionalData(notification, "subscribe");
                        if (data != null)
                        {
                            // Only the presence of the key matters; its value is ignored.
                            App.PushActionRequest = new PushActionRequest(PushAction.GoToSubscribe, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "OneSignalService.ParseSubscribe");
                    }

                    try
                    {
                        object data = GetAdditionalData(notification, "article");
                        if (data != null)
                        {
                            var articleId = Convert.ToInt32(data.ToString());
                            App.PushActionRequest = new PushActionRequest(PushAction.OpenArticle, articleId);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "OneSignalService.ParseArticleId");
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "OneSignalService.OnNotificationOpened");
            }
        }

        /// <summary>
        /// Returns null when the notification, its payload, the data map or the key is missing, so
        /// callers need only one null check.
        /// </summary>
        private object GetAdditionalData(OSNotification notification, string key)
        {
            return notification != null &&
                notification.payload != null &&
                notification.payload.additionalData != null &&
                notification.payload.additionalData.ContainsKey(key) ? notification.payload.additionalData[key] : null;
        }

        private bool HasNotificationAlreadyBeenProcessed(OSNotification notification)
        {
            // A notification without an id is never reported as processed, so each such
            // notification queues a sync.
            if (notification == null || notification.payload == null || notification.payload.notificationID == null)
            {
                return false;
            }

            return _processedNotificationIds.Contains(notification.payload.notificationID);
        }

        private void MarkNotificationAsProcessed(OSNotification notification)
        {
            if (notification == null || notification.payload == null || notification.payload.notificationID == null)
            {
                return;
            }

            try
            {
                // At 1000 stored ids the whole set is cleared rather than trimmed, so after a
                // clear an older notification can queue a sync again.
                if (_processedNotificationIds.Count == 1000)
                {
                    _processedNotificationIds.Clear();
                }

                _processedNotificationIds.Add(notification.payload.notificationID);
            }
            catch
            {
                // If Clear or Add throws, the set is replaced with an empty one and this id is not
                // recorded.
                _processedNotificationIds = new HashSet<string>();
            }
        }

        public void ClearNotifications()
        {
            Helper.TRACE("OneSignalService.ClearNotifications");
        }

        public void RequestNotificationPermission()
        {
            Helper.TRACE("OneSignalService.RequestNotificationPermission");

            if (!IsEmulator())
            {
                OneSignal.Current.RegisterForPushNotifications();
            }
        }

        /// <summary>
        /// A null user id is treated as a logout and handed to UnregisterUser.
        /// </summary>
        public void RegisterUser(string userId)
        {
            if (userId == null)
            {
                UnregisterUser();
                return;
            }

            Helper.TRACE("OneSignalService.RegisterUser", userId);

            // The id is recorded before the tag is sent and reset to null if sending throws. On an
            // emulator the id is recorded without any tag being sent.
            RegisteredUserId = userId;

            if (!IsEmulator())
            {
                try
                {
                    OneSignal.Current.SendTag(Globals.OneSignalTagKeyUserId, userId); // use shortkeys
                }
                catch (Exception ex)
                {
                    RegisteredUserId = null;

                    LogException(ex, "OneSignalService.RegisterUser");
                }
            }
        }

        public void UnregisterUser()
        {
            Helper.TRACE("OneSignalService.UnregisterUser");

            // The previous id is kept so it can be restored if deleting the tag throws.
            // RegisteredUserId then still matches the tag that remains set.
            string lastRegisteredUserId = RegisteredUserId;

            RegisteredUserId = null;

            if (!IsEmulator())
            {
                try
                {
                    OneSignal.Current.DeleteTag(Globals.OneSignalTagKeyUserId); // use shortkeys
                }
                catch (Exception ex)
                {
                    RegisteredUserId = lastRegisteredUserId;

                    LogException(ex, "OneSignalService.UnregisterUser");
                }
            }
        }


        private bool IsEmulator()
        {
            return MainApplication.IsEmulator;
        }

        private void LogException(Exception exception, string action = null)
        {
            _serviceLocator.Logger.LogException(exception, action);
        }
    }
}
