/*
 * Describes one sold item inside a post-receipt reply, as one value of the SalesItems dictionary.
 * Money values and quantity are decimal, so fractional quantities and cents bind exactly.
 */
using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Data transfer objects for the NewReceiptItemResponse component
    /// </summary>
    public class NewReceiptItemResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewReceiptItemResponse" /> class.
        /// </summary>
        public NewReceiptItemResponse() { }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("qty")]
        public decimal Qty { get; set; }

        [JsonProperty("unitPrice")]
        public decimal UnitPrice { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("discount")]
        public decimal Discount { get; set; }

        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        /// <summary>
        /// Absent sequence or tax numbers bind as 0.
        /// </summary>
        [JsonProperty("itemSeq")]
        public int ItemSeq { get; set; }

        [JsonProperty("taxNumber")]
        public int TaxNumber { get; set; }

        [JsonProperty("taxAmount")]
        public decimal TaxAmount { get; set; }

        [JsonProperty("taxableAmount")]
        public decimal TaxableAmount { get; set; }
    }
}
