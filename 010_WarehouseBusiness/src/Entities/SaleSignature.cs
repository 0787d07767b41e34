/*
 * Holds the fiscal data of a signed receipt as a plain object serialized with Newtonsoft.Json. It
 * carries receipt and Z-report numbering, device and company details, the fiscal date, total and
 * change, lottery and verification codes, customer identification, and fields for
 * currency-exchange receipts. It has no logic of its own. The members marked with
 * NullValueHandling.Ignore are omitted from the JSON when they are null. Unmarked members are
 * always written.
 */
using Newtonsoft.Json;
using System;

namespace Warehouse.Business.Entities
{
    public class SaleSignature
    {
        /// <summary>
        /// String constants for receipt kinds. ReceiptKind is a free string, so nothing here
        /// restricts it to these two values.
        /// </summary>
        public const string RECEIPT_KIND_FOREX_SALE = "ForexSale";
        public const string RECEIPT_KIND_FOREX_BUY = "ForexBuy";
        /// <summary>
        /// These numeric ids carry no ignore setting, so they are written even when left at 0.
        /// </summary>
        public long ReceiptId { get; set; }
        public int ZReportId { get; set; }
        public long DailyReceiptId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CompanyNumber { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CompanyName { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CompanyAddress { get; set; }
        /// <summary>
        /// DateTime cannot be null, so an unset value is serialized as DateTime.MinValue rather
        /// than being omitted.
        /// </summary>
        public DateTime FiscalDateTime { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FiscalNumber { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LotteryNumber { get; set; }
        /// <summary>
        /// Written on every serialization, so an unset flag appears as false.
        /// </summary>
        public bool WonPrize { get; set; }
        /// <summary>
        /// A double total, written even when it is 0.
        /// </summary>
        public double FiscalTotal { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public double FiscalChange { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptInfo { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string InternalInfo { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerName { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerIdType { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerId { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerTelephone { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerTaxNumber { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptVerificationCode { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptVerificationQRCode { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptKind { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CustomerCountry { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SourceOrPurpose { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Instrument { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DocumentNumber { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string BureauLicenseNumber { get; set; }
    }
}
