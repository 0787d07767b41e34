/*
 * Shape of a periodic report reply: PeriodicReportResponse wraps a status, a status code and a
 * message around one PeriodicReportData, which holds the taxpayer and device identity plus the
 * period's totals by payment type and VAT rate and its ticket counts.
 */
using System.Collections.Generic;

namespace Warehouse.Server.TZVFDRest.Models
{
    /// <summary>
    /// Dates and times are kept as unparsed strings. Unlike the receipt models, these properties
    /// carry no JsonProperty attributes, so their JSON keys are whatever the serializer derives
    /// from the property names.
    /// </summary>
    public class PeriodicReportData
    {
        public string TaxPayerName { get; set; }
        public string Tin { get; set; }
        public string Vrn { get; set; }
        public string Uin { get; set; }
        public string TaxOffice { get; set; }
        public string Address { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Mobile { get; set; }
        public string RegId { get; set; }
        public string EfdSerial { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string RegDate { get; set; }
        public List<PaymentTypeTotal> PaymentTypes { get; set; }
        public List<VatRateTotal> VatRateTotals { get; set; }
        public int TicketsFiscal { get; set; }
        public int TicketsFiscalVoid { get; set; }
        public int TicketsVoid { get; set; }
        public decimal TicketsVoidAmount { get; set; }
        /// <summary>
        /// This is a separate property from the PaymentTypes list above, and both can be filled at
        /// the same time.
        /// </summary>
        public PaymentTypesObject PaymentsTypes { get; set; }
        public decimal Discount { get; set; }
        public decimal Gross { get; set; }
        public List<VatRateTotal> GrossVatRateTotals { get; set; }
    }

    public class PeriodicReportResponse
    {
        public int Status { get; set; }
        public string StatusCode { get; set; }
        public string Message { get; set; }
        public PeriodicReportData Data { get; set; }
    }
}
