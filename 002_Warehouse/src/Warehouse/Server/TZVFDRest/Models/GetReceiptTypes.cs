/*
 * Describes the JSON body returned when one receipt is looked up. GetReceiptResponse is the outer
 * envelope with status, statusCode and message, and its data key deserializes into GetReceiptData,
 * which carries the receipt totals, the customer fields and a list of ReceiptItemResponse lines.
 * Newtonsoft.Json binds each key by the string in its JsonProperty attribute, so a C# property
 * name can be changed without affecting binding, but the attribute string cannot. Every property
 * is a plain get/set over a private field, with no validation or conversion.
 */
using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Payload of one stored receipt. Any key missing from the JSON leaves its field at the
    /// default: 0 for the long, int and decimal fields, and null for the strings and for the item
    /// list.
    /// </summary>
    public class GetReceiptData
    {
        private long id;
        private long receiptNo;
        /// <summary>
        /// Dates and times are kept as the raw strings the server sends and are never parsed here,
        /// so callers that compare or format them must parse them themselves.
        /// </summary>
        private string dateTime;
        private string traderInvoiceNo;
        /// <summary>
        /// Amounts are decimal so that values such as 0.10 are held exactly, which double would not
        /// do.
        /// </summary>
        private decimal totalAmount;
        private decimal taxAmount;
        private decimal taxableAmount;
        private long gc;
        private int dc;
        private string znum;
        private string time;
        private decimal totalDiscount;
        private string receipVerificationNo;
        private string sentAt;
        /// <summary>
        /// This status is a string, while the envelope's status is an int; they are separate keys
        /// at different levels of the JSON.
        /// </summary>
        private string status;
        /// <summary>
        /// A string here, but an int in NewPostReceiptData. A JSON number binds to either type, but
        /// a non-numeric value binds only to this one.
        /// </summary>
        private string custIdType;
        private string custId;
        private string custName;
        private string custPhone;
        private string invoiceVerificationUrl;
        private decimal exchangeRate;
        private string currency;
        /// <summary>
        /// Items stays null, not empty, when the response has no items key, so check for null
        /// before iterating.
        /// </summary>
        private System.Collections.Generic.List<ReceiptItemResponse> items;

        [JsonProperty("id")]
        public long Id { get => id; set => id = value; }

        [JsonProperty("receiptNo")]
        public long ReceiptNo { get => receiptNo; set => receiptNo = value; }

        [JsonProperty("dateTime")]
        public string DateTime { get => dateTime; set => dateTime = value; }

        [JsonProperty("traderInvoiceNo")]
        public string TraderInvoiceNo { get => traderInvoiceNo; set => traderInvoiceNo = value; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get => totalAmount; set => totalAmount = value; }

        [JsonProperty("taxAmount")]
        public decimal TaxAmount { get => taxAmount; set => taxAmount = value; }

        [JsonProperty("taxableAmount")]
        public decimal TaxableAmount { get => taxableAmount; set => taxableAmount = value; }

        [JsonProperty("gc")]
        public long Gc { get => gc; set => gc = value; }

        [JsonProperty("dc")]
        public int Dc { get => dc; set => dc = value; }

        [JsonProperty("znum")]
        public string Znum { get => znum; set => znum = value; }

        [JsonProperty("time")]
        public string Time { get => time; set => time = value; }

        [JsonProperty("totalDiscount")]
        public decimal TotalDiscount { get => totalDiscount; set => totalDiscount = value; }

        /// <summary>
        /// The JSON key is spelled exactly "receipVerificationNo". The attribute string must match
        /// the wire key letter for letter, or the value quietly stays null.
        /// </summary>
        [JsonProperty("receipVerificationNo")]
        public string ReceipVerificationNo { get => receipVerificationNo; set => receipVerificationNo = value; }

        [JsonProperty("sentAt")]
        public string SentAt { get => sentAt; set => sentAt = value; }

        [JsonProperty("status")]
        public string Status { get => status; set => status = value; }

        [JsonProperty("custIdType")]
        public string CustIdType { get => custIdType; set => custIdType = value; }

        [JsonProperty("custId")]
        public string CustId { get => custId; set => custId = value; }

        [JsonProperty("custName")]
        public string CustName { get => custName; set => custName = value; }

        [JsonProperty("custPhone")]
        public string CustPhone { get => custPhone; set => custPhone = value; }

        [JsonProperty("invoiceVerificationUrl")]
        public string InvoiceVerificationUrl { get => invoiceVerificationUrl; set => invoiceVerificationUrl = value; }

        [JsonProperty("exchangeRate")]
        public decimal ExchangeRate { get => exchangeRate; set => exchangeRate = value; }

        [JsonProperty("currency")]
        public string Currency { get => currency; set => currency = value; }

        [JsonProperty("items")]
        public System.Collections.Generic.List<ReceiptItemResponse> Items { get => items; set => items = value; }
    }

    /// <summary>
    /// Envelope around a single receipt. Status and StatusCode are separate keys with different
    /// types and are read as sent.
    /// </summary>
    public class GetReceiptResponse
    {
        private int status;
        private string statusCode;
        private string message;
        private GetReceiptData data;

        [JsonProperty("status")]
        public int Status { get => status; set => status = value; }

        [JsonProperty("statusCode")]
        public string StatusCode { get => statusCode; set => statusCode = value; }

        [JsonProperty("message")]
        public string Message { get => message; set => message = value; }

        /// <summary>
        /// Null when the response has no data key or sends data as null, so read Status or Message
        /// before dereferencing it.
        /// </summary>
        [JsonProperty("data")]
        public GetReceiptData Data { get => data; set => data = value; }
    }
}
