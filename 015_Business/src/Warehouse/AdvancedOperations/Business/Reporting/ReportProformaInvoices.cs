/*
 * Defines the proforma invoices report. The constructor translates the report name and registers
 * two date ranges, the item, lot, partner, location and operation-user filter groups, settlement
 * and closed-date comparisons, and a file-name search, then sets the sort order. ExecuteReport
 * sends the query straight to Configuration.DataProviderExtender.ReportProformaInvoices.
 */
using System;
using System.Data;
using System.Text;
using Warehouse.Data;
using Warehouse.Business;
using static Warehouse.Business.BusinessDomain;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.AdvancedOperations.Business.Bookings;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
    /// <summary>
    /// Custom report P
    /// </summary>
    public class ReportProformaInvoices : ReportQueryBase
    {
        /// <summary>
        /// Custom report P Constructor
        /// </summary>
        public ReportProformaInvoices()
        {
            Name = Translator.GetString("Proforma invoices report");

            // Both date ranges take the same flags, so expiry date behaves in the panel like
            // document date.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.DocDate, DataField.DocDate));
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.ExpireDate, DataField.ExpireDate));
            AppendFiltersForItem(false, true, true, true, false, false, false);
            // Lot filters are appended right after the item group, matching the offers, returns
            // and order reports.
            AppendFiltersForLots();
            AppendFiltersForPartner(false, true);
            // No custom labels are given for the location group, so the base class chooses its
            // text.
            AppendFiltersForLocation(false, true, true, false, null, null, null, true, false);
            AppendFiltersForOperationUser(true, true);
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(false, true, DataFilterLabel.SettlementDate, DataField.SettlementDate));
            // The closed-date comparison works on ClosedTime, not on a date-only field.
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(true, true, DataFilterLabel.ClosedDate, DataField.ClosedTime));
            // The document search runs against FileName rather than DocNumber.
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, false, DataFilterLabel.DocFilter, DataField.FileName));

            // Sorting goes through document date, expiry date, partner, document number, operation
            // timestamp and location, with line number as the last tie-breaker.
            AppendOrder(new Order(DataField.DocDate, DataField.ExpireDate, DataField.PartnerID, DataField.DocNumber, DataField.OperationTimeStamp, DataField.LocationID, DataField.ADCDocLineNumber));
        }

        /// <summary>
        /// Custom report P Help File
        /// </summary>
        public override string HelpFile => "Reports/ReportProformaInvoices";

        /// <summary>
        /// Custom report P Report Type
        /// </summary>
        public override string ReportType => "ReportProformaInvoices";

        /// <summary>
        /// Custom report P Name
        /// </summary>
        public override string ReportTypeName => "Proforma invoices report";

        /// <summary>
        /// Custom report P Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) => Configuration.DataProviderExtender.ReportProformaInvoices(dataQuery);
    }
}
