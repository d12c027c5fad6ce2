/*
 * A server snapshot mixing public fields with properties; Newtonsoft.Json serializes both kinds
 * under their member names.
 */
using System;
using Newtonsoft.Json;

namespace Seldania
{
	public class JsonServerState
	{
		public string UserId;
		public UserStatus UserStatus;
		public UserPhotoStatus UserPhotoStatus;
		/// <summary>
		/// Null when absent from the JSON, not an empty array.
		/// </summary>
		public JsonChat[] Chats;
		public JsonChatMessage[] UndeliveredChatMessages;

		[JsonProperty("psed")]
		public DateTime? UserPremiumSubscriptionEndDate { get; set; }

		[JsonProperty("pced")]
		public DateTime? UserPremiumCustomEndDate { get; set; }
	}
}
