/*
 * Defines the purchase orders report. The constructor names the report and registers two date
 * ranges, the item, lot, partner, location and user filter groups, settlement and closed-date
 * comparisons, and a file-name search. It then appends extra filters for the PreparePurchase
 * operation type and sets a seven-field sort. ExecuteReport forwards the query to
 * Configuration.DataProviderExtender.ReportPurchaseOrders.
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
    public class ReportPurchaseOrders : ReportQueryBase
    {
        /// <summary>
        /// Custom report A Constructor
        /// </summary>
        public ReportPurchaseOrders()
        {
            Name = Translator.GetString("Purchase orders report");

            // Document date and expiry date each get their own range filter with identical flags.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.DocDate, DataField.DocDate));
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.ExpireDate, DataField.ExpireDate));
            AppendFiltersForItem(false, true, true, true, false, false, false);
            AppendFiltersForLots();
            AppendFiltersForPartner(false, true);
            // The location group takes no custom labels, and its flag pattern matches the other
            // document reports.
            AppendFiltersForLocation(false, true, true, false, null, null, null, true, false);
            AppendFiltersForOperationUser(true, true);
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(false, true, DataFilterLabel.SettlementDate, DataField.SettlementDate));
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(true, true, DataFilterLabel.ClosedDate, DataField.ClosedTime));
            // FileName is the field searched by the document filter.
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, false, DataFilterLabel.DocFilter, DataField.FileName));

            // The operation-type add-on filters are appended after all the fixed filters and
            // before the sort. Apart from these add-on filters, this constructor matches the
            // purchase returns report.
            AppendOperTypeAddonFilters(OperationType.PreparePurchase);

            // Line number is the last of the seven sort keys, after document date, expiry date,
            // partner, document number, operation timestamp and location.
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
        public override string ReportTypeName => "Purchase orders report";

        /// <summary>
        /// Custom report A Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) => Configuration.DataProviderExtender.ReportPurchaseOrders(dataQuery);
    }
}
