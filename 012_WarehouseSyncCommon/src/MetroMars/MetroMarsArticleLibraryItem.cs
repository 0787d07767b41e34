/*
 * Holds one article-library record as Newtonsoft.Json deserializes it, with each property bound to
 * a camelCase JSON key through JsonProperty. The connector fetches a list of these records and
 * indexes them by SubsysId.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Warehouse.Sync.Common.MetroMars
{
    public class MetroMarsArticleLibraryItem
    {
        [JsonProperty("articleLibraryId")]
        public string ArticleLibraryId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("subsysId")]
        public string SubsysId { get; set; }

        /// <summary>
        /// Typed as object, so this binds whatever JSON value arrives here, such as a string, a
        /// number or null, with no conversion.
        /// </summary>
        [JsonProperty("mgbId")]
        public object MgbId { get; set; }

        [JsonProperty("ean")]
        public string Ean { get; set; }

        [JsonProperty("otherEans")]
        public List<string> OtherEans { get; set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("bundleUnit")]
        public string BundleUnit { get; set; }

        /// <summary>
        /// A missing key leaves this at 0.
        /// </summary>
        [JsonProperty("bundleSize")]
        public double BundleSize { get; set; }

        [JsonProperty("vatRate")]
        public object VatRate { get; set; }

        [JsonProperty("brand")]
        public object Brand { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The timestamps stay raw strings and nothing here parses them.
        /// </summary>
        [JsonProperty("createdAt")]
        public string CreatedAt { get; set; }

        [JsonProperty("updatedAt")]
        public string UpdatedAt { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("updatedBy")]
        public string UpdatedBy { get; set; }
    }
}
