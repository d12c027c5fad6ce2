/*
 * Another user's profile as seen by this client. BirthDate, MatchDate, Gender and LocationDistance
 * are not nullable, so when absent they take zero values: DateTime.MinValue, Male and 0.
 */
using System;
using Newtonsoft.Json;

namespace Seldania
{
	public class JsonUser
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public Gender Gender { get; set; }
		public DateTime BirthDate { get; set; }
		public string Photo { get; set; }
		public DateTime MatchDate { get; set; }
		public string LocationName { get; set; }
		public double LocationDistance { get; set; }
		public double? LocationLatitude { get; set; }
		public double? LocationLongitude { get; set; }
		public string ChatId { get; set; }

		/// <summary>
		/// The only field here with a short JSON key, "ped".
		/// </summary>
		[JsonProperty("ped")]
		public DateTime? PremiumEndDate { get; set; }
	}
}
