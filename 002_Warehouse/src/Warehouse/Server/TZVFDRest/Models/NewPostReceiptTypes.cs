/*
 * Models the JSON returned after a new receipt is posted, plus two shapes for payment amounts.
 * NewPostReceiptResponse wraps status, statusCode and message around NewPostReceiptData. That
 * class holds the receipt totals, the customer fields, a list of per-rate VAT totals, and the sold
 * lines as NewReceiptItemResponse objects keyed by string. PaymentTypeTotal pairs one payment type
 * name with an amount, while PaymentTypesObject has one decimal slot for each of five fixed
 * payment kinds. Newtonsoft.Json binds every property through its JsonProperty name, and none of
 * the accessors validate or convert values.
 */
using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Compared with GetReceiptData, this payload has no id, adds totalAmountTaxExcl,
    /// totalTaxAmount, paymentType and vatRateTotals, and carries its lines in a dictionary rather
    /// than a list.
    /// </summary>
    public class NewPostReceiptData
    {
        private long receiptNo;
        private string traderInvoiceNo;
        private decimal totalAmount;
        /// <summary>
        /// The tax-exclusive total and the tax total are separate keys. Nothing here computes them
        /// or checks that they add up to totalAmount.
        /// </summary>
        private decimal totalAmountTaxExcl;
        private decimal totalTaxAmount;
        /// <summary>
        /// One payment type string per receipt, unlike the split amounts in PaymentTypesObject.
        /// </summary>
        private string paymentType;
        private string dateTime;
        private string currency;
        private string znum;
        private long gc;
        private int dc;
        private string receipVerificationNo;
        private string invoiceVerificationUrl;
        private decimal exchangeRate;
        /// <summary>
        /// salesItems arrives as a JSON object, not an array, and each of its property names
        /// becomes a dictionary key. Dictionary enumeration order is not specified, so code that
        /// needs the lines in a set order must sort them itself.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, NewReceiptItemResponse> salesItems;
        private System.Collections.Generic.List<VatRateTotal> vatRateTotals;
        /// <summary>
        /// An int here, so a JSON value that is not a number, or a numeric string, makes
        /// deserialization throw instead of binding.
        /// </summary>
        private int custIdType;
        private string custId;
        private string custName;
        private string custPhone;

        [JsonProperty("receiptNo")]
        public long ReceiptNo { get => receiptNo; set => receiptNo = value; }

        [JsonProperty("traderInvoiceNo")]
        public string TraderInvoiceNo { get => traderInvoiceNo; set => traderInvoiceNo = value; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get => totalAmount; set => totalAmount = value; }

        [JsonProperty("totalAmountTaxExcl")]
        public decimal TotalAmountTaxExcl { get => totalAmountTaxExcl; set => totalAmountTaxExcl = value; }

        [JsonProperty("totalTaxAmount")]
        public decimal TotalTaxAmount { get => totalTaxAmount; set => totalTaxAmount = value; }

        [JsonProperty("paymentType")]
        public string PaymentType { get => paymentType; set => paymentType = value; }

        [JsonProperty("dateTime")]
        public string DateTime { get => dateTime; set => dateTime = value; }

        [JsonProperty("currency")]
        public string Currency { get => currency; set => currency = value; }

        [JsonProperty("znum")]
        public string Znum { get => znum; set => znum = value; }

        [JsonProperty("gc")]
        public long Gc { get => gc; set => gc = value; }

        [JsonProperty("dc")]
        public int Dc { get => dc; set => dc = value; }

        /// <summary>
        /// This wire key is spelled "receipVerificationNo" and must match exactly for the value to
        /// bind.
        /// </summary>
        [JsonProperty("receipVerificationNo")]
        public string ReceipVerificationNo { get => receipVerificationNo; set => receipVerificationNo = value; }

        [JsonProperty("invoiceVerificationUrl")]
        public string InvoiceVerificationUrl { get => invoiceVerificationUrl; set => invoiceVerificationUrl = value; }

        [JsonProperty("exchangeRate")]
        public decimal ExchangeRate { get => exchangeRate; set => exchangeRate = value; }

        [JsonProperty("salesItems")]
        public System.Collections.Generic.Dictionary<string, NewReceiptItemResponse> SalesItems { get => salesItems; set => salesItems = value; }

        [JsonProperty("vatRateTotals")]
        public System.Collections.Generic.List<VatRateTotal> VatRateTotals { get => vatRateTotals; set => vatRateTotals = value; }

        [JsonProperty("custIdType")]
        public int CustIdType { get => custIdType; set => custIdType = value; }

        [JsonProperty("custId")]
        public string CustId { get => custId; set => custId = value; }

        [JsonProperty("custName")]
        public string CustName { get => custName; set => custName = value; }

        [JsonProperty("custPhone")]
        public string CustPhone { get => custPhone; set => custPhone = value; }
    }

    /// <summary>
    /// Envelope returned after a post, with the same status, statusCode and message keys as
    /// GetReceiptResponse.
    /// </summary>
    public class NewPostReceiptResponse
    {
        private int status;
        private string statusCode;
        private string message;
        private NewPostReceiptData data;

        [JsonProperty("status")]
        public int Status { get => status; set => status = value; }

        [JsonProperty("statusCode")]
        public string StatusCode { get => statusCode; set => statusCode = value; }

        [JsonProperty("message")]
        public string Message { get => message; set => message = value; }

        /// <summary>
        /// Null when the response has no data key or sends data as null, so check it before reading
        /// the receipt fields.
        /// </summary>
        [JsonProperty("data")]
        public NewPostReceiptData Data { get => data; set => data = value; }
    }

    /// <summary>
    /// One sold line of a posted receipt. Amount, Discount, TaxAmount and TaxableAmount are all
    /// taken as sent, and this class does not check them against Qty times UnitPrice.
    /// </summary>
    public class NewReceiptItemResponse
    {
        private string name;
        private decimal qty;
        private decimal unitPrice;
        private decimal amount;
        private decimal discount;
        private string taxCode;
        private int itemSeq;
        /// <summary>
        /// TaxNumber is an int, bound separately from the TaxCode string; the class does not link
        /// the two.
        /// </summary>
        private int taxNumber;
        private decimal taxAmount;
        private decimal taxableAmount;

        [JsonProperty("name")]
        public string Name { get => name; set => name = value; }

        [JsonProperty("qty")]
        public decimal Qty { get => qty; set => qty = value; }

        [JsonProperty("unitPrice")]
        public decimal UnitPrice { get => unitPrice; set => unitPrice = value; }

        [JsonProperty("amount")]
        public decimal Amount { get => amount; set => amount = value; }

        [JsonProperty("discount")]
        public decimal Discount { get => discount; set => discount = value; }

        [JsonProperty("taxCode")]
        public string TaxCode { get => taxCode; set => taxCode = value; }

        [JsonProperty("itemSeq")]
        public int ItemSeq { get => itemSeq; set => itemSeq = value; }

        [JsonProperty("taxNumber")]
        public int TaxNumber { get => taxNumber; set => taxNumber = value; }

        [JsonProperty("taxAmount")]
        public decimal TaxAmount { get => taxAmount; set => taxAmount = value; }

        [JsonProperty("taxableAmount")]
        public decimal TaxableAmount { get => taxableAmount; set => taxableAmount = value; }
    }

    /// <summary>
    /// One name/amount pair. A list of these can hold any number of payment types, and the class
    /// itself does not prevent repeats.
    /// </summary>
    public class PaymentTypeTotal
    {
        private string paymentType;
        private decimal amount;

        [JsonProperty("paymentType")]
        public string PaymentType { get => paymentType; set => paymentType = value; }

        [JsonProperty("amount")]
        public decimal Amount { get => amount; set => amount = value; }
    }

    /// <summary>
    /// Has five fixed slots, so only these payment kinds bind. Any kind missing from the JSON reads
    /// as 0, and other keys are ignored by default.
    /// </summary>
    public class PaymentTypesObject
    {
        private decimal cash;
        private decimal cheque;
        private decimal ccard;
        private decimal emoney;
        private decimal invoice;

        [JsonProperty("cash")]
        public decimal Cash { get => cash; set => cash = value; }

        [JsonProperty("cheque")]
        public decimal Cheque { get => cheque; set => cheque = value; }

        [JsonProperty("ccard")]
        public decimal Ccard { get => ccard; set => ccard = value; }

        [JsonProperty("emoney")]
        public decimal Emoney { get => emoney; set => emoney = value; }

        [JsonProperty("invoice")]
        public decimal Invoice { get => invoice; set => invoice = value; }
    }
}
