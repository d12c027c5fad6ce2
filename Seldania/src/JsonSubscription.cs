/*
 * A purchase record keyed by single-letter JSON names. Renaming a property is safe, but changing
 * the attribute strings breaks the format.
 */
using System;
using Newtonsoft.Json;

namespace Seldania
{
	public class JsonSubscription
	{
		[JsonProperty("i")]
		public string PurchaseId { get; set; }

		[JsonProperty("s")]
		public string PurchaseState { get; set; }

		[JsonProperty("t")]
		public string PurchaseToken { get; set; }

		[JsonProperty("l")]
		public string PurchasePayload { get; set; }

		/// <summary>
		/// A plain int rather than an enum, so any number deserializes.
		/// </summary>
		[JsonProperty("y")]
		public int SubscriptionType { get; set; }

		[JsonProperty("p")]
		public string ProductId { get; set; }

		/// <summary>
		/// Non-nullable, so a missing "e" key gives DateTime.MinValue.
		/// </summary>
		[JsonProperty("e")]
		public DateTime EndDateUtc { get; set; }
	}
}
