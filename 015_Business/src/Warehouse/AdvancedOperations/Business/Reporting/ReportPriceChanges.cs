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
    /// Custom report F
    /// </summary>
    public class ReportPriceChanges : ReportQueryBase
    {
        /// <summary>
        /// Custom report F Constructor
        /// </summary>
        public ReportPriceChanges()
        {
            // Price changes have no partner, lot or location filters; only item, user and price
            // group narrow the rows.
            Name = Translator.GetString("Price changes report");

            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.DocDate, DataField.DocDate));
            // The expiry filter is available but hidden by default, unlike the order reports.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(false, true, DataFilterLabel.ExpireDate, DataField.ExpireDate));
            AppendFiltersForItem(false, true, true, true, false, false, false);
            AppendFiltersForOperationUser(true, true);
            // Price groups are chosen through the currency field, so the listed choices come from
            // the price group filter set and not from plain currencies.
            AppendFilter(new Warehouse.Business.Reporting.FilterChoose(true, true, Currency.GetAllPriceGroupFilters(), DataFilterLabel.CurrencyPriceGroup, DataField.CurrencyID));
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, false, DataFilterLabel.DocFilter, DataField.DocNumber));

            // Partner id stays in the sort even though no partner filter is offered, so rows are
            // still grouped by partner.
            AppendOrder(new Order(DataField.DocDate, DataField.ExpireDate, DataField.PartnerID, DataField.DocNumber, DataField.ADCDocLineNumber));
        }

        /// <summary>
        /// Custom report F Help File
        /// </summary>
        public override string HelpFile => "Reports/PriceChanges";

        /// <summary>
        /// Custom report F Report Type
        /// </summary>
        public override string ReportType => "ReportPriceChanges";

        /// <summary>
        /// Custom report F Name
        /// </summary>
        public override string ReportTypeName => "Price changes report";

        /// <summary>
        /// Custom report F Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) =>
            Warehouse.Business.BusinessDomain.DataAccessProvider.ReportPriceChanges(dataQuery);
    }
}
