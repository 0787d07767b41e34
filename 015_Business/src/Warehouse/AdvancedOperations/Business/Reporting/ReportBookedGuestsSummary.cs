/*
 * Defines the booked guests summary report with four optional filters: partner name, date, partner
 * comment and partner country. It runs the query through the data provider with fixed keys and
 * resource texts. Its print object is built from the date range read back from the executed
 * query's filters.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
    public class ReportBookedGuestsSummary : ReportQueryBase
    {
        public ReportBookedGuestsSummary()
        {
            // The name goes through Translator here, unlike the report that assigns its key
            // directly.
            Name = Translator.GetString("REPORT_BK", null);

            AppendFilter(new FilterRange(false, true, DataFilterLabel.FirstName, DataField.PartnerName));
            AppendFilter(new FilterDateRange(false, true, DataFilterLabel.TypeIn, DataField.Date));
            AppendFilter(new FilterFind(false, true, DataFilterLabel.Navigator, DataField.PartnerComment));
            AppendFilter(new FilterChoose<string>(false, true, Translator.GetAllCountryCodeFilters(), DataFilterLabel.PartnerCountries, DataField.PartnerCountryCode));
        }

        public override string HelpFile
        {
            get { return "advanced_operations.chm::/advanced_operations_reports_2.htm"; }
        }

        public override string ReportType
        {
            get { return "ReportBookedGuestsSummary"; }
        }

        public override string ReportTypeName
        {
            get { return "Booked Guests Summary"; }
        }

        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            return Configuration.DataProviderExtender.ReportBookedGuestsSummary(
                dataQuery,
                "TYPE_IN",
                "KICKBACK",
                ResourceStrings.GetString(-936639639),
                ResourceStrings.GetString(-936639611),
                ResourceStrings.GetString(-936639802),
                PartnerCountryProperty.StaticTypeId.ToString());
        }

        /// <summary>
        /// Takes the first filter covering DataField.Date and reads its first two values as the
        /// start and end of the range. Either value may be null, and both stay null when no such
        /// filter exists.
        /// </summary>
        public override Report GetReportPrintObject(DataQueryResult queryResultSet)
        {
            DateTime? from = null;
            DateTime? to = null;
            DataFilter dataFilter = queryResultSet.Query.Filters.FirstOrDefault(a => a.FilteredFields.Any(d => d == DataField.Date));
            if (dataFilter != null)
            {
                from = (DateTime?)dataFilter.Values[0];
                to = (DateTime?)dataFilter.Values[1];
            }

            return new BookedGuestsSummaryReport(from, to);
        }
    }
}
