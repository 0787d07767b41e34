/*
 * Defines the warranty cards report. The constructor names the report and registers two date
 * ranges, the item, partner, location and user filter groups, a settlement comparison, and two
 * searches, one on serial numbers and one on file names. Unlike the related document reports, it
 * adds no lot filters and no closed-date comparison. ExecuteReport passes the query to
 * Configuration.DataProviderExtender.ReportWarrantyCards.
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
    /// Custom report E
    /// </summary>
    public class ReportWarrantyCards : ReportQueryBase
    {
        /// <summary>
        /// Custom report E Constructor
        /// </summary>
        public ReportWarrantyCards()
        {
            Name = Translator.GetString("Warranty cards report");

            // Document date and expiry date each get their own range filter with the same flags.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.DocDate, DataField.DocDate));
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.ExpireDate, DataField.ExpireDate));
            // The partner group follows the item group directly, with no lot filters between them.
            AppendFiltersForItem(false, true, true, true, false, false, false);
            AppendFiltersForPartner(false, true);
            // The location group gets no custom labels, the same as in the other document reports.
            AppendFiltersForLocation(false, true, true, false, null, null, null, true, false);
            AppendFiltersForOperationUser(true, true);
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(false, true, DataFilterLabel.SettlementDate, DataField.SettlementDate));
            // The serial number search matches the Serial field, and its second flag is true where
            // the other reports' document searches pass false.
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, true, DataFilterLabel.StdSerialNumbers, DataField.Serial));
            // The warranty card search runs on FileName and also passes true as its second flag.
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, true, DataFilterLabel.WarrantyCardFilter, DataField.FileName));

            // The sort order is the same as in the order and return reports, with line number as
            // the last key.
            AppendOrder(new Order(DataField.DocDate, DataField.ExpireDate, DataField.PartnerID, DataField.DocNumber, DataField.OperationTimeStamp, DataField.LocationID, DataField.ADCDocLineNumber));
        }

        /// <summary>
        /// Custom report E Help File
        /// </summary>
        public override string HelpFile => "Reports/WarrantyCards";

        /// <summary>
        /// Custom report E Report Type
        /// </summary>
        public override string ReportType => "ReportWarrantyCards";

        /// <summary>
        /// Custom report E Name
        /// </summary>
        public override string ReportTypeName => "Warranty cards report";

        /// <summary>
        /// Custom report E Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) => Configuration.DataProviderExtender.ReportWarrantyCards(dataQuery);
    }
}
