/*
 * Holds one row of a receipt listing. It uses the same wire keys as GetReceiptData but only a
 * subset of them: it has no time, sentAt, custIdType, invoiceVerificationUrl, exchangeRate,
 * currency or items. Newtonsoft.Json ignores unmatched JSON keys by default, so extra keys in a
 * row are dropped rather than rejected. Each property is a plain wrapper over its private field,
 * bound by the name in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    public class InvoiceListItem
    {
        private long id;
        private long receiptNo;
        /// <summary>
        /// Kept as the unparsed string from the server, so any sorting or filtering by date needs
        /// parsing first.
        /// </summary>
        private string dateTime;
        private string traderInvoiceNo;
        /// <summary>
        /// A missing amount reads as 0, which cannot be told apart from a real zero.
        /// </summary>
        private decimal totalAmount;
        private decimal taxAmount;
        private decimal taxableAmount;
        private long gc;
        private int dc;
        private string znum;
        private decimal totalDiscount;
        /// <summary>
        /// The wire key is spelled "receipVerificationNo" and must stay exactly so in the attribute
        /// for the value to bind.
        /// </summary>
        private string receipVerificationNo;
        /// <summary>
        /// Text status, read as sent; this class does not check it against any fixed set of values.
        /// </summary>
        private string status;
        private string custName;
        private string custPhone;
        private string custId;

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

        [JsonProperty("totalDiscount")]
        public decimal TotalDiscount { get => totalDiscount; set => totalDiscount = value; }

        [JsonProperty("receipVerificationNo")]
        public string ReceipVerificationNo { get => receipVerificationNo; set => receipVerificationNo = value; }

        [JsonProperty("status")]
        public string Status { get => status; set => status = value; }

        [JsonProperty("custName")]
        public string CustName { get => custName; set => custName = value; }

        [JsonProperty("custPhone")]
        public string CustPhone { get => custPhone; set => custPhone = value; }

        [JsonProperty("custId")]
        public string CustId { get => custId; set => custId = value; }
    }
}
