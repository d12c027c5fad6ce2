/*
 * Holds interstitial ad limits read from JSON, whose short keys map onto these properties through
 * JsonProperty.
 */
using Newtonsoft.Json;

namespace Seldania
{
    public class AdsConfiguration
    {
        [JsonProperty("d")]
        public int Interstitial_MaxImpressionsPerDay { get; set; }

        [JsonProperty("h")]
        public int Interstitial_MinHoursBetweenImpressions { get; set; }

        [JsonProperty("fb")]
        public double Interstitial_FacebookFrequency { get; set; }
    }
}
