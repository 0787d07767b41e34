/*
 * Data-transfer shapes for a Z report call over REST: ZReportRequest sends a date, and
 * ZReportResponse wraps a status, a code, a message and a ZReportData payload. Newtonsoft.Json
 * binds each attributed property to the camelCase key in its JsonProperty, so renaming a property
 * is harmless but changing a key string breaks the wire format. Dates, times and identifiers
 * travel as strings and are not parsed here.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Keys missing from the JSON leave strings and lists null and numeric totals at zero, so
    /// callers must check lists before iterating them.
    /// </summary>
    public class ZReportData
    {
        [JsonProperty("taxPayerName")] public string TaxPayerName { get; set; }
        [JsonProperty("tin")] public string Tin { get; set; }
        [JsonProperty("vrn")] public string Vrn { get; set; }
        [JsonProperty("uin")] public string Uin { get; set; }
        [JsonProperty("taxOffice")] public string TaxOffice { get; set; }
        [JsonProperty("address")] public string Address { get; set; }
        [JsonProperty("street")] public string Street { get; set; }
        [JsonProperty("city")] public string City { get; set; }
        [JsonProperty("mobile")] public string Mobile { get; set; }
        [JsonProperty("regId")] public string RegId { get; set; }
        [JsonProperty("efdSerial")] public string EfdSerial { get; set; }
        [JsonProperty("znum")] public string Znum { get; set; }
        [JsonProperty("date")] public string Date { get; set; }
        [JsonProperty("time")] public string Time { get; set; }
        [JsonProperty("regDate")] public string RegDate { get; set; }
        [JsonProperty("firstReceipt")] public string FirstReceipt { get; set; }
        [JsonProperty("lastReceipt")] public string LastReceipt { get; set; }
        /// <summary>
        /// Differs by one letter from the paymentsTypes key below, which binds to a different
        /// property and to a single object instead of a list.
        /// </summary>
        [JsonProperty("paymentTypes")] public List<PaymentTypeTotal> PaymentTypes { get; set; }
        [JsonProperty("vatRateTotals")] public List<VatRateTotal> VatRateTotals { get; set; }
        [JsonProperty("dailyTotal")] public decimal DailyTotal { get; set; }
        [JsonProperty("ticketsFiscal")] public int TicketsFiscal { get; set; }
        [JsonProperty("ticketsFiscalVoid")] public int TicketsFiscalVoid { get; set; }
        [JsonProperty("ticketsVoid")] public int TicketsVoid { get; set; }
        [JsonProperty("ticketsVoidAmount")] public decimal TicketsVoidAmount { get; set; }
        [JsonProperty("items")] public List<ZReportItem> Items { get; set; }
        [JsonProperty("paymentsTypes")] public PaymentTypesObject PaymentsTypes { get; set; }
        [JsonProperty("discount")] public decimal Discount { get; set; }
        [JsonProperty("gross")] public decimal Gross { get; set; }
        [JsonProperty("grossVatRateTotals")] public List<VatRateTotal> GrossVatRateTotals { get; set; }
    }

    /// <summary>
    /// Has no JsonProperty attributes, so Newtonsoft writes keys as the PascalCase property names
    /// and matches incoming keys to them case-insensitively.
    /// </summary>
    public class ZReportItem
    {
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }
        public decimal TaxableAmount { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal Discount { get; set; }
        public string TaxCode { get; set; }
        public string Name { get; set; }
        public long InvoiceId { get; set; }
    }

    public class ZReportRequest
    {
        [JsonProperty("date")] public string Date { get; set; }
    }

    public class ZReportResponse
    {
        /// <summary>
        /// Status is numeric and StatusCode is text; they are separate keys and nothing here links
        /// one to the other.
        /// </summary>
        [JsonProperty("status")] public int Status { get; set; }
        [JsonProperty("statusCode")] public string StatusCode { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
        /// <summary>
        /// Stays null when the response has no data key.
        /// </summary>
        [JsonProperty("data")] public ZReportData Data { get; set; }
    }
}
