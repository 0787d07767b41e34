/*
 * Carries the same receipt totals, verification and customer fields as the dictionary-based
 * variant. Here the items come as an ordered list of ReceiptItemResponse, and the customer id type
 * is a string. The placement of the customer fields in the class has no effect on JSON binding,
 * which goes by key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Data transfer objects for the PostReceiptData component
    /// </summary>
    public class PostReceiptData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PostReceiptData" /> class.
        /// </summary>
        public PostReceiptData() { }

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

        [JsonProperty("dateTime")]
        public string DateTime { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("znum")]
        public string Znum { get; set; }

        [JsonProperty("gc")]
        public long Gc { get; set; }

        [JsonProperty("dc")]
        public int Dc { get; set; }

        /// <summary>
        /// A string here binds JSON text as given and a numeric id as its digits, so either form is
        /// accepted.
        /// </summary>
        [JsonProperty("custIdType")]
        public string CustIdType { get; set; }

        [JsonProperty("custId")]
        public string CustId { get; set; }

        [JsonProperty("custName")]
        public string CustName { get; set; }

        [JsonProperty("custPhone")]
        public string CustPhone { get; set; }

        /// <summary>
        /// The key must match the received JSON exactly for the value to bind.
        /// </summary>
        [JsonProperty("receipVerificationNo")]
        public string ReceipVerificationNo { get; set; }

        [JsonProperty("invoiceVerificationUrl")]
        public string InvoiceVerificationUrl { get; set; }

        /// <summary>
        /// A reply without this key leaves the rate at 0.
        /// </summary>
        [JsonProperty("exchangeRate")]
        public decimal ExchangeRate { get; set; }

        /// <summary>
        /// The items keep the order of the JSON array.
        /// </summary>
        [JsonProperty("salesItems")]
        public List<ReceiptItemResponse> SalesItems { get; set; }

        [JsonProperty("vatRateTotals")]
        public List<VatRateTotal> VatRateTotals { get; set; }
    }
}
