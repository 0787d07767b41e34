/*
 * Defines the offers report as a set of filters and a sort order over document lines. The
 * constructor names the report and registers document-date and expiry-date ranges, the shared
 * item, lot, partner, location and user filter groups, settlement and closed-date comparisons, and
 * a file-name search. ExecuteReport hands the query to
 * Configuration.DataProviderExtender.ReportOffers without changing it.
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
    /// Custom report G
    /// </summary>
    public class ReportOffers : ReportQueryBase
    {
        /// <summary>
        /// Custom report G Constructor
        /// </summary>
        public ReportOffers()
        {
            Name = Translator.GetString("Offers report");

            // The boolean arguments are positional. The proforma, returns and order reports use
            // the same values in the same order, so keep them in step to keep those filter panels
            // alike.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.DocDate, DataField.DocDate));
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.ExpireDate, DataField.ExpireDate));
            AppendFiltersForItem(false, true, true, true, false, false, false);
            AppendFiltersForLots();
            AppendFiltersForPartner(false, true);
            // The three nulls mean no custom location labels are given here, whereas the
            // housekeeping report passes profile-based text in these positions.
            AppendFiltersForLocation(false, true, true, false, null, null, null, true, false);
            AppendFiltersForOperationUser(true, true);
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(false, true, DataFilterLabel.SettlementDate, DataField.SettlementDate));
            // The closed-date comparison targets the ClosedTime field.
            AppendFilter(new Warehouse.Business.Reporting.FilterCompare(true, true, DataFilterLabel.ClosedDate, DataField.ClosedTime));
            // The document search matches FileName, while the price-change and promotion reports
            // search DocNumber.
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, false, DataFilterLabel.DocFilter, DataField.FileName));

            // The seven sort keys go from document date down to line number, which breaks the
            // final ties.
            AppendOrder(new Order(DataField.DocDate, DataField.ExpireDate, DataField.PartnerID, DataField.DocNumber, DataField.OperationTimeStamp, DataField.LocationID, DataField.ADCDocLineNumber));
        }

        /// <summary>
        /// Custom report G Help File
        /// </summary>
        public override string HelpFile => "Reports/ReportOffers";

        /// <summary>
        /// Custom report G Report Type
        /// </summary>
        public override string ReportType => "ReportOffers";

        /// <summary>
        /// Custom report G Name
        /// </summary>
        public override string ReportTypeName => "Offers report";

        /// <summary>
        /// Custom report G Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) => Configuration.DataProviderExtender.ReportOffers(dataQuery);
    }
}
