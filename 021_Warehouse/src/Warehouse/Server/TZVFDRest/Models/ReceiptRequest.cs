using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Holds the body of a receipt request: the invoice number, total, payment and customer
    /// details, currency, and the list of sale lines. Each property is serialized under its
    /// JsonProperty name.
    /// </summary>
    public class ReceiptRequest
    {
        [JsonProperty("traderInvoiceNo")]
        public string TraderInvoiceNo { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }

        [JsonProperty("paymentType")]
        public string PaymentType { get; set; }

        [JsonProperty("custIdType")]
        public string CustIdType { get; set; }

        [JsonProperty("custId")]
        public string CustId { get; set; }

        [JsonProperty("custName")]
        public string CustName { get; set; }

        [JsonProperty("custPhone")]
        public string CustPhone { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        /// <summary>
        /// A decimal defaults to 0, so an unset rate is sent as 0.
        /// </summary>
        [JsonProperty("exchangeRate")]
        public decimal ExchangeRate { get; set; }

        /// <summary>
        /// The date is kept as a string, so the caller supplies the exact text format. Inside this
        /// class the name also hides System.DateTime.
        /// </summary>
        [JsonProperty("dateTime")]
        public string DateTime { get; set; }

        /// <summary>
        /// The list is never created here, so it stays null until assigned.
        /// </summary>
        [JsonProperty("salesItems")]
        public List<ReceiptItem> SalesItems { get; set; }
    }
}
