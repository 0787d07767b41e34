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
    /// Custom report D
    /// </summary>
    public class ReportPromotions : ReportQueryBase
    {
        /// <summary>
        /// Custom report D Constructor
        /// </summary>
        public ReportPromotions()
        {
            // The displayed name is translated, while ReportTypeName returns the shorter
            // untranslated key "Promotions".
            Name = Translator.GetString("Promotions report");

            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(true, true, DataFilterLabel.DocDate, DataField.DocDate));
            // A promotion has a start and an end date, filtered separately through ValueDate and
            // ValueDate2; both are hidden by default.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(false, true, DataFilterLabel.ValueDate, DataField.ValueDate));
            // The label for the end date is ExpireDate2 while the field is ValueDate2.
            AppendFilter(new Warehouse.Business.Reporting.FilterDateRange(false, true, DataFilterLabel.ExpireDate2, DataField.ValueDate2));
            AppendFiltersForItem(false, true, true, true, false, false, false);
            AppendFiltersForOperationUser(true, true);
            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, false, DataFilterLabel.DocFilter, DataField.DocNumber));

            // Sorting by start then end date after the document date lists promotions in the order
            // they take effect.
            AppendOrder(new Order(DataField.DocDate, DataField.ValueDate, DataField.ValueDate2, DataField.PartnerID, DataField.DocNumber, DataField.ADCDocLineNumber));
        }
        
        /// <summary>
        /// Custom report D Help File
        /// </summary>
        public override string HelpFile => "Reports/Promotions";

        /// <summary>
        /// Custom report D Report Type
        /// </summary>
        public override string ReportType => "ReportPromotions";

        /// <summary>
        /// Custom report D Name
        /// </summary>
        public override string ReportTypeName => "Promotions";

        /// <summary>
        /// Custom report D Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) =>
            Warehouse.Business.BusinessDomain.DataAccessProvider.ReportPromotions(dataQuery);
    }
}
