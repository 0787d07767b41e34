/*
 * Holds one line of a receipt as returned by the service. It carries a per-line tax amount and
 * drops the unspsc field found on ReceiptItem.
 */
using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    public class ReceiptItemResponse
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("unitPrice")]
        public decimal UnitPrice { get; set; }

        [JsonProperty("qty")]
        public decimal Qty { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        [JsonProperty("discount")]
        public decimal Discount { get; set; }

        [JsonProperty("taxAmount")]
        public decimal TaxAmount { get; set; }
    }
}
