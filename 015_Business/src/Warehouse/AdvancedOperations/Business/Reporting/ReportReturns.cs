/*
 * Defines the returns report. The constructor translates the report name and registers two date
 * ranges, the item, lot, partner, location and user filter groups, settlement and closed-date
 * comparisons, and a file-name search. It then sets a seven-field sort. ExecuteReport passes the
 * query unchanged to Configuration.DataProviderExtender.ReportReturns.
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
    /// Custom report B
    /// </summary>
    public class ReportReturns : ReportQueryBase
    {
        /// <summary>
        /// Custom report B Constructor
        /// </summary>
        public ReportReturns()
        {
            Name = Translator.GetString("Returns report");

            // Document date and expiry date are separate range filters with the same flags.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.DocDate, DataField.DocDate));
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.ExpireDate, DataField.ExpireDate));
            AppendFiltersForItem(false, true, true, true, false, false, false);
            // Lot filters follow the item group, in the same order used by the offers and order
            // reports.
            AppendFiltersForLots();
            AppendFiltersForPartner(false, true);
            // Null labels mean the location group carries no report-specific text.
            AppendFiltersForLocation(false, true, true, false, null, null, null, true, false);
            AppendFiltersForOperationUser(true, true);
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(false, true, DataFilterLabel.SettlementDate, DataField.SettlementDate));
            // Closing is compared through ClosedTime.
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(true, true, DataFilterLabel.ClosedDate, DataField.ClosedTime));
            // The document search matches FileName, not DocNumber.
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, false, DataFilterLabel.DocFilter, DataField.FileName));

            // Sorting runs from document date through expiry date, partner, document number,
            // timestamp and location, and ends with line number.
            AppendOrder(new Order(DataField.DocDate, DataField.ExpireDate, DataField.PartnerID, DataField.DocNumber, DataField.OperationTimeStamp, DataField.LocationID, DataField.ADCDocLineNumber));
        }

        /// <summary>
        /// Custom report B Help File
        /// </summary>
        public override string HelpFile => "Reports/Returns";

        /// <summary>
        /// Custom report B Report Type
        /// </summary>
        public override string ReportType => "ReportReturns";

        /// <summary>
        /// Custom report B Name
        /// </summary>
        public override string ReportTypeName => "Returns report";

        /// <summary>
        /// Custom report B Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) => Configuration.DataProviderExtender.ReportReturns(dataQuery);
    }
}
