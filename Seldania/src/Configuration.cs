/*
 * Holds the app's remotely tunable settings as properties backed by Load and Save under fixed
 * keys. Each property is read with a default that applies until a value has been saved. Update
 * takes a parsed JsonConfiguration and writes only the fields it actually carries, through private
 * setters, so anything not sent keeps its earlier value. Store links are kept as tab-separated
 * templates and formatted for the current platform on every read. A few values get floors on read,
 * and EnableAds is overridden for fake users through the service locator's state.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
    public class Configuration : Initializable, IConfiguration
    {
        /// <summary>
        /// Fixed in code rather than stored, so Update cannot change it.
        /// </summary>
        public string BaseUrl
        {
            get
            {
                return "https://seldania.example";
            }
        }

        public string RateAppUrl
        {
            get
            {
                // The stored value is a template pair: the iOS entry first, then the Android
                // entry, separated by a tab, each with a {0} slot for the app id. Update saves the
                // raw pair, and the formatting happens here on every read.
                var urls = Load<string>("RateAppUrl", "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id={0}&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software\tmarket://details?id={0}");
                // Both entries must be present and non-empty, because blanks are dropped and index
                // 1 is read.
                var url = urls.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var iOSUrl = string.Format(url[0], App.ServiceLocator.Configuration.AppleAppId);
                var androidUrl = string.Format(url[1], App.ServiceLocator.Configuration.AndroidPackageName);
                // Device.OnPlatform returns the iOS string on iOS, the Android string on Android,
                // and an empty string on any other platform.
                return Device.OnPlatform(iOSUrl, androidUrl, "");
            }
            private set
            {
                Save("RateAppUrl", value);
            }
        }

        public string UpgradeAppUrl
        {
            get
            {
                // Same tab-separated pair layout as RateAppUrl, here pointing at the store listing
                // pages instead of the review pages.
                var urls = Load<string>("UpgradeAppUrl", "https://itunes.apple.com/ca/app/id{0}?mt=8\thttps://play.google.com/store/apps/details?id={0}");
                var url = urls.Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var iOSUrl = string.Format(url[0], App.ServiceLocator.Configuration.AppleAppId);
                var androidUrl = string.Format(url[1], App.ServiceLocator.Configuration.AndroidPackageName);
                var result = Device.OnPlatform(iOSUrl, androidUrl, "");
                return result;
            }
            private set
            {
                Save("UpgradeAppUrl", value);
            }
        }

        public string AppleAppId
        {
            get
            {
                // Fixed in code and formatted into the {0} slot of the store link templates, as is
                // AndroidPackageName below.
                return "YOUR_APPLE_APP_ID";
            }
        }

        public string AndroidPackageName
        {
            get
            {
                return "YOUR_ANDROID_PACKAGE_NAME";
            }
        }

        public bool IsFirstLike
        {
            get
            {
                // Defaults to true until false is stored; unlike the remote settings, its setter
                // is public and Update never touches it.
                return Load<bool>("IsFirstLike", true);
            }
            set
            {
                Save("IsFirstLike", value);
            }
        }

        public bool EnableAds
        {
            get
            {
                // A fake user never gets ads, whatever the stored flag says. If the service
                // locator or its state is not set yet, the stored flag alone decides.
                if(_serviceLocator != null)
                {
                    if(_serviceLocator.State != null)
                    {
                        if(_serviceLocator.State.IsFakeUser)
                        {
                            return false;
                        }
                    }
                }

                // Ads stay off until a configuration explicitly turns them on.
                return Load<bool>("EnableAds", false);
            }
            private set
            {
                Save("EnableAds", value);
            }
        }

        public string AdMobUnitId_Android
        {
            get
            {
                // Empty until Update supplies a unit id; the four AdMob ids are stored separately
                // by platform and by format.
                return Load<string>("AdMobUnitId_Android", "");
            }
            private set
            {
                Save("AdMobUnitId_Android", value);
            }
        }

        public string AdMobInterstitialUnitId_Android
        {
            get
            {
                return Load<string>("AdMobInterstitialUnitId_Android", "");
            }
            private set
            {
                Save("AdMobInterstitialUnitId_Android", value);
            }
        }

        public string AdMobUnitId_iOS
        {
            get
            {
                return Load<string>("AdMobUnitId_iOS", "");
            }
            private set
            {
                Save("AdMobUnitId_iOS", value);
            }
        }

        public string AdMobInterstitialUnitId_iOS
        {
            get
            {
                return Load<string>("AdMobInterstitialUnitId_iOS", "");
            }
            private set
            {
                Save("AdMobInterstitialUnitId_iOS", value);
            }
        }

        public int MaxConsecutiveSentMessages
        {
            get
            {
                // Acts as a floor: a stored 5 reads back as 10, while a stored 25 reads back as
                // 25.
                return Math.Max(10, Load<int>("MaxConsecutiveSentMessages", 10));
            }
            private set
            {
                Save("MaxConsecutiveSentMessages", value);
            }
        }

        public bool EnableSounds
        {
            get
            {
                return Load<bool>("EnableSounds", true);
            }
            private set
            {
                Save("EnableSounds", value);
            }
        }

        public bool IsAppExpired
        {
            get
            {
                return Load<bool>("IsAppExpired", false);
            }
            private set
            {
                Save("IsAppExpired", value);
                // Only this setting raises a change notification, so bound views see the expiry as
                // soon as Update applies it.
                NotifyPropertyChanged("IsAppExpired");
            }
        }

        public int RandomMinWaitShort
        {
            get
            {
                // Each bound of the short, long and configuration wait pairs is stored and updated
                // on its own, with defaults of 10/30, 60/180 and 360/2880.
                return Load<int>("RandomMinWaitShort", 10);
            }
            private set
            {
                Save("RandomMinWaitShort", value);
            }
        }

        public int RandomMaxWaitShort
        {
            get
            {
                return Load<int>("RandomMaxWaitShort", 30);
            }
            private set
            {
                Save("RandomMaxWaitShort", value);
            }
        }

        public int RandomMinWaitLong
        {
            get
            {
                return Load<int>("RandomMinWaitLong", 60);
            }
            private set
            {
                Save("RandomMinWaitLong", value);
            }
        }

        public int RandomMaxWaitLong
        {
            get
            {
                return Load<int>("RandomMaxWaitLong", 180);
            }
            private set
            {
                Save("RandomMaxWaitLong", value);
            }
        }

        public int RandomMinWaitConfiguration
        {
            get
            {
                return Load<int>("RandomMinWaitConfiguration", 6 * 60);
            }
            private set
            {
                Save("RandomMinWaitConfiguration", value);
            }
        }

        public int RandomMaxWaitConfiguration
        {
            get
            {
                return Load<int>("RandomMaxWaitConfiguration", 2 * 24 * 60);
            }
            private set
            {
                Save("RandomMaxWaitConfiguration", value);
            }
        }

        public bool EnableTelemetryForExceptions
        {
            get
            {
                return Load<bool>("EnableTelemetryForExceptions", false);
            }
            private set
            {
                Save("EnableTelemetryForExceptions", value);
            }
        }

        public DateTime LastUpdateTime
        {
            get
            {
                // Saved as given but converted to local time on read; DateTime.MinValue is what
                // comes back when nothing has been saved.
                return Load<DateTime>("LastUpdateTime", DateTime.MinValue).ToLocalTime();
            }
            set
            {
                // Public and outside Update, so it is written by whichever code records a refresh,
                // not by the JSON.
                Save("LastUpdateTime", value);
            }
        }

        public string SupportUrl
        {
            get
            {
                // The support, terms, privacy, share and feedback links keep these built-in
                // addresses until Update supplies replacements.
                return Load<string>("SupportUrl", "https://www.seldania.example/support");
            }
            private set
            {
                Save("SupportUrl", value);
            }
        }

        public string TermsUrl
        {
            get
            {
                return Load<string>("TermsUrl", "https://www.seldania.example/terms");
            }
            private set
            {
                Save("TermsUrl", value);
            }
        }

        public string PrivacyUrl
        {
            get
            {
                return Load<string>("PrivacyUrl", "https://www.seldania.example/privacy");
            }
            private set
            {
                Save("PrivacyUrl", value);
            }
        }

        public string ShareUrl
        {
            get
            {
                return Load<string>("ShareUrl", "https://www.seldania.example");
            }
            private set
            {
                Save("ShareUrl", value);
            }
        }

        public string FeedbackUrl
        {
            get
            {
                return Load<string>("FeedbackUrl", "mailto:support@seldania.example");
            }
            private set
            {
                Save("FeedbackUrl", value);
            }
        }

        public TimeSpan FrequencyUpdateConfiguration
        {
            get
            {
                var minUpdateFrequency = 30;
                // Stored in whole minutes, with a default of 1440 (one day) and a 30-minute floor:
                // a stored 10 reads back as 30 minutes, and a stored 90 reads back as 90.
                var updateFrequency = Math.Max(minUpdateFrequency, Load<int>("UpdateFrequency", 24 * 60));
                return new TimeSpan(0, updateFrequency, 0);
            }
            private set
            {
                // The TimeSpan is cut to whole minutes, so 90.5 minutes is stored as 90.
                Save("UpdateFrequency", (int)value.TotalMinutes);
            }
        }

        /// <summary>
        /// Applies a partial server configuration. A null object is ignored, and each field is
        /// copied only when it is present (HasValue for value types, non-null for strings), so
        /// omitted fields keep their stored values. An empty string still counts as present and
        /// replaces the stored one.
        /// </summary>
        public void Update(JsonConfiguration json)
        {
            if (json == null)
            {
                return;
            }

            if (json.IsAppExpired.HasValue)
            {
                // Goes through the notifying setter, so IsAppExpired listeners hear about the
                // change during this call.
                IsAppExpired = json.IsAppExpired.Value;
            }

            if (json.EnableAds.HasValue)
            {
                EnableAds = json.EnableAds.Value;
            }

            if (json.SupportUrl != null)
            {
                SupportUrl = json.SupportUrl;
            }

            if (json.PrivacyUrl != null)
            {
                PrivacyUrl = json.PrivacyUrl;
            }

            if (json.TermsUrl != null)
            {
                TermsUrl = json.TermsUrl;
            }

            if (json.ShareUrl != null)
            {
                ShareUrl = json.ShareUrl;
            }

            if (json.AdMobUnitId_Android != null)
            {
                AdMobUnitId_Android = json.AdMobUnitId_Android;
            }

            if (json.AdMobInterstitialUnitId_Android != null)
            {
                AdMobInterstitialUnitId_Android = json.AdMobInterstitialUnitId_Android;
            }

            if (json.AdMobUnitId_iOS != null)
            {
                AdMobUnitId_iOS = json.AdMobUnitId_iOS;
            }

            if (json.AdMobInterstitialUnitId_iOS != null)
            {
                AdMobInterstitialUnitId_iOS = json.AdMobInterstitialUnitId_iOS;
            }

            if (json.MaxConsecutiveSentMessages.HasValue)
            {
                MaxConsecutiveSentMessages = json.MaxConsecutiveSentMessages.Value;
            }

            if (json.UpdateFrequencyInMinutes.HasValue)
            {
                // Minutes arrive as an int and pass through the TimeSpan setter, which stores them
                // back as minutes. The 30-minute floor is applied only on read.
                FrequencyUpdateConfiguration = new TimeSpan(0, json.UpdateFrequencyInMinutes.Value, 0);
            }

            if (json.EnableTelemetryForExceptions.HasValue)
            {
                EnableTelemetryForExceptions = json.EnableTelemetryForExceptions.Value;
            }

            if (json.RandomMinWaitLong.HasValue)
            {
                RandomMinWaitLong = json.RandomMinWaitLong.Value;
            }

            if (json.RandomMaxWaitLong.HasValue)
            {
                RandomMaxWaitLong = json.RandomMaxWaitLong.Value;
            }

            if (json.RandomMinWaitShort.HasValue)
            {
                RandomMinWaitShort = json.RandomMinWaitShort.Value;
            }

            if (json.RandomMaxWaitShort.HasValue)
            {
                RandomMaxWaitShort = json.RandomMaxWaitShort.Value;
            }

            if (json.RandomMinWaitConfiguration.HasValue)
            {
                RandomMinWaitConfiguration = json.RandomMinWaitConfiguration.Value;
            }

            if (json.RandomMaxWaitConfiguration.HasValue)
            {
                RandomMaxWaitConfiguration = json.RandomMaxWaitConfiguration.Value;
            }

            if (json.RateAppUrl != null)
            {
                // Saved as the raw tab-separated template pair; the getter formats it with the app
                // id on the next read.
                RateAppUrl = json.RateAppUrl;
            }

            if (json.UpgradeAppUrl != null)
            {
                UpgradeAppUrl = json.UpgradeAppUrl;
            }
        }
    }
}
