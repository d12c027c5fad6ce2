/*
 * A daily quote record whose JSON keys are short strings set by JsonProperty. The properties can
 * be renamed freely, but changing those strings breaks the wire format.
 */
using System;
using Newtonsoft.Json;

namespace Seldania
{
	public class JsonDailyQuote
	{
		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("l")]
		public string Language { get; set; }

		[JsonProperty("t")]
		public string Text { get; set; }

		[JsonProperty("a")]
		public string Author { get; set; }

		[JsonProperty("i")]
		public string ImageUrl { get; set; }

		[JsonProperty("c")]
		public string Credits { get; set; }

		/// <summary>
		/// Non-nullable, so a missing "x" key leaves DateTime.MinValue.
		/// </summary>
		[JsonProperty("x")]
		public DateTime ExpiryDate { get; set; }
	}
}
