/*
 * Newtonsoft JSON contracts for posting a sales receipt and reading the reply. A ReceiptRequest
 * with its ReceiptItem lines goes out, and a PostReceiptResponse comes back whose PostReceiptData
 * echoes the sale and adds per-item tax amounts, receipt numbering and VAT totals. The
 * JsonProperty attributes fix the camelCase wire keys, so property names can be renamed freely but
 * the quoted keys cannot. VatRateTotal is also used by the periodic report.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// One sold line. Amounts are decimal, so a product such as qty 3 × unitPrice 1.10 = 3.30 stays
    /// exact. Nothing here checks that Amount matches Qty × UnitPrice or that Discount was applied,
    /// so that consistency is up to the code that fills it.
    /// </summary>
    public class ReceiptItem
    {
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

        /// <summary>
        /// This is a plain string, and nothing restricts it to the VatRateTotal codes.
        /// </summary>
        [JsonProperty("taxCode")]
        public string TaxCode { get; set; }

        [JsonProperty("unspsc")]
        public string Unspsc { get; set; }
    }

    /// <summary>
    /// TotalAmount is sent as given and is not summed from SalesItems. DateTime is a preformatted
    /// string whose format is set by whoever fills it. With default settings, an unset ExchangeRate
    /// serializes as 0 and unset strings as null.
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

        [JsonProperty("exchangeRate")]
        public decimal ExchangeRate { get; set; }

        [JsonProperty("dateTime")]
        public string DateTime { get; set; }

        [JsonProperty("salesItems")]
        public List<ReceiptItem> SalesItems { get; set; }
    }

    /// <summary>
    /// The reply-side line is like ReceiptItem but has no unspsc key, and it adds a TaxAmount the
    /// request lacks.
    /// </summary>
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

    public class VatRateTotal
    {
        /// <summary>The VAT categories, as the registration names its tax codes (tax_A ... tax_E).</summary>
        public const string VAT_A = "A";
        public const string VAT_B = "B";
        public const string VAT_C = "C";
        public const string VAT_D = "D";
        public const string VAT_E = "E";

        /// <summary>
        /// Each entry ties a Code to its Rate, the amount totalled under that code and the tax on
        /// that amount.
        /// </summary>
        [JsonProperty("rate")]
        public decimal Rate { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }
        [JsonProperty("taxAmount")]
        public decimal TaxAmount { get; set; }
    }

    /// <summary>
    /// If the data key is absent, Data stays null after deserialization, so check Status or
    /// StatusCode before reading it.
    /// </summary>
    public class PostReceiptResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public PostReceiptData Data { get; set; }
    }

    /// <summary>
    /// ReceiptNo and Gc are long and Dc is int, so a JSON number outside those ranges makes
    /// deserialization fail rather than truncate.
    /// </summary>
    public class PostReceiptData
    {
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
        
        [JsonProperty("custIdType")]
        public string CustIdType { get; set; }

        [JsonProperty("custId")]
        public string CustId { get; set; }

        [JsonProperty("custName")]
        public string CustName { get; set; }

        [JsonProperty("custPhone")]
        public string CustPhone { get; set; }

        /// <summary>
        /// Keep this key text exactly as written, because binding goes by this string and not by
        /// the property name.
        /// </summary>
        [JsonProperty("receipVerificationNo")]
        public string ReceipVerificationNo { get; set; }

        [JsonProperty("invoiceVerificationUrl")]
        public string InvoiceVerificationUrl { get; set; }

        [JsonProperty("exchangeRate")]
        public decimal ExchangeRate { get; set; }

        [JsonProperty("salesItems")]
        public List<ReceiptItemResponse> SalesItems { get; set; }

        [JsonProperty("vatRateTotals")]
        public List<VatRateTotal> VatRateTotals { get; set; }
    }
}
