/*
 * Defines the purchase returns report. The constructor names the report and registers
 * document-date and expiry-date ranges, the item, lot, partner, location and operation-user filter
 * groups, settlement and closed-date comparisons, and a file-name search, then sets the sort. It
 * adds no operation-type filters. ExecuteReport sends the query to
 * Configuration.DataProviderExtender.ReportPurchaseReturns.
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
    /// Custom report A
    /// </summary>
    public class ReportPurchaseReturns : ReportQueryBase
    {
        /// <summary>
        /// Custom report A Constructor
        /// </summary>
        public ReportPurchaseReturns()
        {
            Name = Translator.GetString("Purchase returns report");

            // The first two filters are date ranges that share one flag pattern.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.DocDate, DataField.DocDate));
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.ExpireDate, DataField.ExpireDate));
            AppendFiltersForItem(false, true, true, true, false, false, false);
            // The lot filters depend on the item group above and are added straight after it.
            AppendFiltersForLots();
            AppendFiltersForPartner(false, true);
            // No custom location labels are passed, unlike in the housekeeping report.
            AppendFiltersForLocation(false, true, true, false, null, null, null, true, false);
            AppendFiltersForOperationUser(true, true);
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(false, true, DataFilterLabel.SettlementDate, DataField.SettlementDate));
            // The closed-date comparison uses the ClosedTime field.
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(true, true, DataFilterLabel.ClosedDate, DataField.ClosedTime));
            // The document search is on FileName.
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, false, DataFilterLabel.DocFilter, DataField.FileName));

            // Rows sort by document date first and by line number last.
            AppendOrder(new Order(DataField.DocDate, DataField.ExpireDate, DataField.PartnerID, DataField.DocNumber, DataField.OperationTimeStamp, DataField.LocationID, DataField.ADCDocLineNumber));
        }

        /// <summary>
        /// Custom report A Help File
        /// </summary>
        public override string HelpFile => "Reports/ReportPurchaseOrders";

        /// <summary>
        /// Custom report A Report Type
        /// </summary>
        public override string ReportType => "ReportPurchaseReturns";

        /// <summary>
        /// Custom report A Name
        /// </summary>
        public override string ReportTypeName => "Purchase returns report";

        /// <summary>
        /// Custom report A Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) => Configuration.DataProviderExtender.ReportPurchaseReturns(dataQuery);
    }
}
