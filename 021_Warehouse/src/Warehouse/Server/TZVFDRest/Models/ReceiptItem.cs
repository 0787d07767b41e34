/*
 * Holds one sale line for a receipt request, serialized by Newtonsoft.Json under the lower-camel
 * names in each JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    public class ReceiptItem
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("qty")]
        public decimal Qty { get; set; }

        [JsonProperty("unitPrice")]
        public decimal UnitPrice { get; set; }

        /// <summary>
        /// Amount is stored on its own, and nothing here ties it to Qty times UnitPrice.
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("discount")]
        public decimal Discount { get; set; }

        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        [JsonProperty("unspsc")]
        public string Unspsc { get; set; }
    }
}
