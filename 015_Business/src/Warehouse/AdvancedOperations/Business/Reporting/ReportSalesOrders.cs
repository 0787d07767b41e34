/*
 * Defines the sales orders report. The constructor names the report and registers date ranges, the
 * item, lot, partner, location and operation-user filter groups, settlement and closed-date
 * comparisons, and a file-name search. It then appends extra filters for the PrepareSale operation
 * type and sets the sort. ExecuteReport forwards the query to
 * Configuration.DataProviderExtender.ReportSalesOrders.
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
    /// Custom report C
    /// </summary>
    public class ReportSalesOrders : ReportQueryBase
    {
        /// <summary>
        /// Custom report C Constructor
        /// </summary>
        public ReportSalesOrders()
        {
            Name = Translator.GetString("Sales orders report");

            // The two date ranges share one flag pattern, the same as in the purchase and offer
            // reports.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.DocDate, DataField.DocDate));
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.ExpireDate, DataField.ExpireDate));
            AppendFiltersForItem(false, true, true, true, false, false, false);
            AppendFiltersForLots();
            AppendFiltersForPartner(false, true);
            // No custom labels are given to the location group.
            AppendFiltersForLocation(false, true, true, false, null, null, null, true, false);
            AppendFiltersForOperationUser(true, true);
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(false, true, DataFilterLabel.SettlementDate, DataField.SettlementDate));
            // The closed-date filter compares against ClosedTime.
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(true, true, DataFilterLabel.ClosedDate, DataField.ClosedTime));
            // FileName is the field searched for documents.
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, false, DataFilterLabel.DocFilter, DataField.FileName));

            // The operation-type add-on filters come last among the filters, after the fixed set
            // and before the sort. PrepareSale here plays the role PreparePurchase plays in the
            // purchase orders report.
            AppendOperTypeAddonFilters(OperationType.PrepareSale);

            // There are seven sort keys, ending with line number.
            AppendOrder(new Order(DataField.DocDate, DataField.ExpireDate, DataField.PartnerID, DataField.DocNumber, DataField.OperationTimeStamp, DataField.LocationID, DataField.ADCDocLineNumber));
        }

        /// <summary>
        /// Custom report C Help File
        /// </summary>
        public override string HelpFile => "Reports/ReportSalesOrders";

        /// <summary>
        /// Custom report C Report Type
        /// </summary>
        public override string ReportType => "ReportSalesOrders";

        /// <summary>
        /// Custom report C Name
        /// </summary>
        public override string ReportTypeName => "Sales orders report";

        /// <summary>
        /// Custom report C Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) => Configuration.DataProviderExtender.ReportSalesOrders(dataQuery);
    }
}
