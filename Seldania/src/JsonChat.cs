/*
 * Describes one chat as exchanged in JSON: its participants, timing, reveal and block flags,
 * enabled actions and end reason.
 */
using Newtonsoft.Json;
using System;

namespace Seldania
{
    public class JsonChat
    {
        /// <summary>
        /// Properties without a JsonProperty attribute use their own names as JSON keys.
        /// </summary>
        public string Id { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        public DateTime StartTimeUtc { get; set; }

        public DateTime EndTimeUtc { get; set; }

        public int LeftSeconds { get; set; }

        public bool IsOpen { get; set; }

        public bool IsCurrent { get; set; }

        public bool IsRevealedMe { get; set; }

        public bool IsRevealedUser { get; set; }

        public int ConsecutiveMessageCount { get; set; }

        public bool IsNextEnabled { get; set; }

        public bool IsLikeEnabled { get; set; }

        public bool BlockedByMe { get; set; }

        public bool BlockedByUser { get; set; }

        public JsonChatEndReason EndReason { get; set; }

        public bool IsUserDeleted { get; set; }

        /// <summary>
        /// Nullable, so an absent or null "uped" value stays null instead of becoming
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("uped")]
        public DateTime? UserPremiumEndDate { get; set; }
    }
}
