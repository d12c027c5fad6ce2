/*
 * The signed-in user's own profile and filter settings. Most fields are nullable, so a partial
 * payload leaves the unsent ones null rather than at zero or false. PhotoStatus and Status are not
 * nullable, so when missing they fall back to their first members, Missing and Idle. The two
 * premium dates use the short keys psed and pced, the same keys JsonServerState uses.
 */
using System;
using Newtonsoft.Json;

namespace Seldania
{
	public class JsonMyUser
	{
		public string Id { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public UserPhotoStatus PhotoStatus { get; set; }
		public UserStatus Status { get; set; }
		public string Name { get; set; }
		public Gender? Gender { get; set; }
		public DateTime? BirthDate { get; set; }
		public string Description { get; set; }
		public string Photo { get; set; }
		public string PositionName { get; set; }
		public double? PositionLongitude { get; set; }
		public double? PositionLatitude { get; set; }
		public string Culture { get; set; }
		public string Timezone { get; set; }
		public FilterGender? FilterGender { get; set; }
		/// <summary>
		/// FilterAgeMin and FilterAgeMax are not checked against each other here.
		/// </summary>
		public int? FilterAgeMin { get; set; }
		public int? FilterAgeMax { get; set; }
		public double? FilterDistanceKm { get; set; }
		public bool? NotifyDailyQuote { get; set; }
		public bool? NotifyArticle { get; set; }

		[JsonProperty("psed")]
		public DateTime? PremiumSubscriptionEndDate { get; set; }

		[JsonProperty("pced")]
		public DateTime? PremiumCustomEndDate { get; set; }
	}
}
