/*
 * Holds the data part of a post-receipt reply, bound from JSON by Newtonsoft through the key in
 * each JsonProperty attribute. Amounts are decimal, and any key absent from the JSON leaves its
 * property at its default of 0 or null. The sold items arrive as a keyed dictionary, and the
 * customer id type is an integer.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Data transfer objects for the NewPostReceiptData component
    /// </summary>
    public class NewPostReceiptData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NewPostReceiptData" /> class.
        /// </summary>
        public NewPostReceiptData() { }

        [JsonProperty("receiptNo")]
        public long ReceiptNo { get; set; }

        [JsonProperty("traderInvoiceNo")]
        public string TraderInvoiceNo { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }

        [JsonProperty("totalAmountTaxExcl")]
        public decimal TotalAmountTaxExcl { get; set; }

        [JsonProperty("totalTaxAmount")]
        public decimal TotalTaxAmount { get; set; }

        [JsonProperty("paymentType")]
        public string PaymentType { get; set; }

        /// <summary>
        /// The timestamp stays a string, exactly as received, and is never parsed here.
        /// </summary>
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// Znum is kept as text, unlike the numeric Gc and Dc.
        /// </summary>
        [JsonProperty("znum")]
        public string Znum { get; set; }

        [JsonProperty("gc")]
        public long Gc { get; set; }

        [JsonProperty("dc")]
        public int Dc { get; set; }

        /// <summary>
        /// The JSON key must stay exactly as written for this field to bind.
        /// </summary>
        [JsonProperty("receipVerificationNo")]
        public string ReceipVerificationNo { get; set; }

        [JsonProperty("invoiceVerificationUrl")]
        public string InvoiceVerificationUrl { get; set; }

        [JsonProperty("exchangeRate")]
        public decimal ExchangeRate { get; set; }

        /// <summary>
        /// Newtonsoft turns each property name of the JSON object into a dictionary key, and each
        /// key maps to one item.
        /// </summary>
        [JsonProperty("salesItems")]
        public Dictionary<string, NewReceiptItemResponse> SalesItems { get; set; }

        [JsonProperty("vatRateTotals")]
        public List<VatRateTotal> VatRateTotals { get; set; }

        /// <summary>
        /// The JSON value must be a number or a numeric string, or deserialization fails.
        /// </summary>
        [JsonProperty("custIdType")]
        public int CustIdType { get; set; }

        [JsonProperty("custId")]
        public string CustId { get; set; }

        [JsonProperty("custName")]
        public string CustName { get; set; }

        [JsonProperty("custPhone")]
        public string CustPhone { get; set; }
    }
}
