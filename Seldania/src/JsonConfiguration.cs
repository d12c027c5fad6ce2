/*
 * A configuration payload, deserialized by property name since no member carries a JsonProperty
 * attribute. Every value-type setting is nullable, so a setting absent from the JSON stays null
 * and can be told apart from false or zero. Several settings come as pairs with _Android and _iOS
 * suffixes, one value for each platform.
 */
namespace Seldania
{
	public class JsonConfiguration
	{
		public string UserId { get; set; }
		public string Token { get; set; }
		public string[] ApplicationMessages { get; set; }
		/// <summary>
		/// Null here means the payload did not say, which differs from an explicit false.
		/// </summary>
		public bool? IsAppExpired { get; set; }
		public string BaseUrl { get; set; }
		public string SupportUrl { get; set; }
		public string PrivacyUrl { get; set; }
		public string ShareUrl { get; set; }
		public string TermsUrl { get; set; }
		public bool? EnableAds { get; set; }
		public string AdMobUnitId_Android { get; set; }
		public string AdMobInterstitialUnitId_Android { get; set; }
		public string AdMobUnitId_iOS { get; set; }
		public string AdMobInterstitialUnitId_iOS { get; set; }
		public string FacebookBannerId_Android { get; set; }
		public string FacebookInterstitialId_Android { get; set; }
		public string FacebookBannerId_iOS { get; set; }
		public string FacebookInterstitialId_iOS { get; set; }
		public string AdsConfiguration_iOS { get; set; }
		public string AdsConfiguration_Android { get; set; }
		public string RateAppUrl { get; set; }
		public string UpgradeAppUrl { get; set; }
		/// <summary>
		/// Left null when absent, so callers need their own fallback before using it as a count.
		/// </summary>
		public int? MaxConsecutiveSentMessages { get; set; }
		public int? UpdateFrequencyInMinutes { get; set; }
		public bool? EnableTelemetryForExceptions { get; set; }
		public bool? EnableTelemetryForCrashes { get; set; }
		/// <summary>
		/// Each wait setting comes as a min/max pair, and nothing here checks that min is not above
		/// max.
		/// </summary>
		public int? RandomMinWaitLong { get; set; }
		public int? RandomMaxWaitLong { get; set; }
		public int? RandomMinWaitShort { get; set; }
		public int? RandomMaxWaitShort { get; set; }
		public int? RandomMinWaitConfiguration { get; set; }
		public int? RandomMaxWaitConfiguration { get; set; }
		public string SubscriptionProductIds_iOS { get; set; }
		public string SubscriptionProductIds_Android { get; set; }
	}
}
