using System.Collections.Generic;

namespace Com.OneSignal
{
	/// <summary>
	/// Platform side of the OneSignal push-notification calls; each member forwards to the native
	/// SDK.
	/// </summary>
	public interface OneSignalPlatform
	{
		/// <summary>
		/// Used to set the current logging level for debugging
		/// </summary>
		/// <param name="logLevel">logLevel is the logging level for debug log messages. This parameter corresponds to logLevel in the debug log format.</param>
		/// <param name="visualLevel">visualLevel is the logging level for toast messages. These are mostly for debugging, but are also used for notifications that need the users attention.</param>
		/// <returns>none</returns>
		void SetLogLevel(OneSignal.LOG_LEVEL logLevel, OneSignal.LOG_LEVEL visualLevel);

		/// <summary>
		/// Prompts the user for push notifications permission with the default prompt
		/// </summary>
		/// <returns>none</returns>
		void RegisterForPushNotifications();

		/// <summary>
		/// Used to send a key-value pair of values as tags and are used for segmenting your users.
		/// </summary>
		/// <param name="tagName">Key value</param>
		/// <param name="tagValue">Value value</param>
		/// <returns>none</returns>
		void SendTag(string tagName, string tagValue);

		/// <summary>
		/// Used to send a key-value set of string pairs as tags and are used for segmenting your users.
		/// </summary>
		/// <param name="tags">IDictionary<string, string></param>
		/// <returns>none</returns>
		void SendTags(IDictionary<string, string> tags);

		/// <summary>
		/// Used to get back tag values currently on the device. Handy for checking if a tag is set before trying to set it.
		/// </summary>
		/// <returns>none</returns>
		void GetTags();

		/// <summary>
		/// Used to delete a single tag on the user's device
		/// </summary>
		/// <param name="key">Key value</param>
		/// <returns>none</returns>
		void DeleteTag(string key);

		/// <summary>
		/// Deletes up to 50 tags at once, separated by a comma & in the format "key1, key2, key3"
		/// </summary>
		/// <param name="keys">List of keys (string)</param>
		/// <returns>none</returns>
		void DeleteTags(IList<string> keys);

		/// <summary>
		/// You should listen for the event notifying you that your app successfully registered a user
		/// and has a user ID assigned. Once this happens you have a user ID and push token that can be saved to
		/// your server database. If your user declines permission to show notifications, 
		/// you still have a user ID but no push token.
		/// 
		/// https://documentation.onesignal.com/v10.0.0/docs/android-native-sdk#section--idsavailable
		/// </summary>
		/// <returns>none</returns>
		void IdsAvailable();

		/// <summary>
		/// By default, push notifications are enabled for all users. This method allows you to opt users out of receiving notifications through push channel.
		/// </summary>
		/// <param name="enable">If true, subscription for the device will be enabled. If false, it will be disabled.</param>
		/// <returns>none</returns>
		/// <remarks>https://documentation.onesignal.com/docs/android-native-sdk#section--setsubscription-</remarks>
		void SetSubscription(bool enable);

		/// <summary>
		/// To send notifications from the app itself, simply set the headings, contents 
		/// and your app ID that you would like notification to be sent to. 
		/// <remarks>You need to exercise considerable discretion when using PostNotification
		/// since clients can see the app ID you used. Sending notifications from the 
		/// client can compromise you and is against OneSignal's TOS.</remarks>
		/// </summary>
		/// <returns>none</returns>
		/// <param name="data">Post notification.</param>
		void PostNotification(Dictionary<string, object> data);

		/// <summary>
		/// Used to sync hashed email. Email is hashed by OneSignal first.
		/// </summary>
		/// <param name="email">Email.</param>
		void SyncHashedEmail(string email);

		/// <summary>
		/// This sets up location prompting. You must still enable background location permissions
		/// in your Android manifest seperately. This method should be called whenever the app currently
		/// has focus. This method performs the following steps every 24hrs on the latest activity that has
		/// had its own OneSignal.init called on it.
		/// 
		/// 1. If the app has already been granted location permissions by the user, location is collected.
		/// 2. If the app does not have location permissions, a prompt is shown to request location permission.
		/// 3. If the users denies the native permission prompt, we will fallback on a system dialog for location.
		/// 4. It will either use the correct last location or it will request a single location update.
		/// </summary>
		/// <returns>none</returns>
		void PromptLocation();
	}
}
