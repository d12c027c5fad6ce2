/*
 * Carries an article's id, title, subtitle and expiry, each mapped to a short JSON key by
 * JsonProperty.
 */
using Newtonsoft.Json;
using System;

namespace Seldania
{
    public class JsonArticle
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("t")]
        public string Title { get; set; }

        [JsonProperty("s")]
        public string Subtitle { get; set; }

        [JsonProperty("x")]
        public DateTime ExpiryDate { get; set; }
    }
}
