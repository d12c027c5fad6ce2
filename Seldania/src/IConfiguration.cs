/*
 * Holds server-driven settings that are replaced by passing a JsonConfiguration to Update, with
 * FrequencyUpdateConfiguration and the settable LastUpdateTime available for timing the next
 * fetch. It exposes the base URL, app expiry, store identifiers, per-platform AdMob unit ids,
 * support and legal links, the consecutive-message cap, sound and telemetry switches, and min and
 * max bounds for three kinds of random waits. IsFirstLike is the only other settable value.
 */
using System;
using System.ComponentModel;

namespace Seldania
{
	public interface IConfiguration : IInitializable, INotifyPropertyChanged
	{
		void Update(JsonConfiguration json);

		TimeSpan FrequencyUpdateConfiguration { get; }
		DateTime LastUpdateTime { get; set; }

		string BaseUrl { 
            get;
        }

		bool IsAppExpired { get; }
		string AppleAppId { get; }
		string AndroidPackageName { get; }

		bool EnableAds { get; }
		string AdMobUnitId_Android { get; }
		string AdMobInterstitialUnitId_Android { get; }
		string AdMobUnitId_iOS { get; }
		string AdMobInterstitialUnitId_iOS { get; }

		string SupportUrl { get; }
		string PrivacyUrl { get; }
		string TermsUrl { get; }
		string ShareUrl { get; }
		string FeedbackUrl { get; }

		int MaxConsecutiveSentMessages { get; }

		string RateAppUrl { get; }
		string UpgradeAppUrl { get; }

		bool EnableSounds { get; }

		int RandomMinWaitShort { get; }
		int RandomMaxWaitShort { get; }

		int RandomMinWaitLong { get; }
		int RandomMaxWaitLong { get; }

		int RandomMinWaitConfiguration { get; }
		int RandomMaxWaitConfiguration { get; }

		bool EnableTelemetryForExceptions { get; }

		bool IsFirstLike { get; set; }
	}
}
