/*
 * Defines the meals-by-date report: a required date range filter, plus a query that passes the
 * breakfast, lunch and dinner item ids, each with its children's variant, to the data provider.
 */
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
    public class ReportBookingMealsByDate : ReportQueryBase
    {
        public ReportBookingMealsByDate()
        {
            Name = Translator.GetString("REPORT_MD", null);

            AppendFilter(new FilterDateRange(true, true, DataFilterLabel.TypeIn, DataField.Date));
        }

        public override string HelpFile
        {
            get { return "advanced_operations.chm::/advanced_operations_reports_72.htm"; }
        }

        public override string ReportType
        {
            get { return "ReportBookingMealsByDate"; }
        }

        public override string ReportTypeName
        {
            get { return "Booking Meals by Date"; }
        }

        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            // The profile is read again on every execution, so the item ids in effect at run time
            // are the ones used.
            BookingProfile profile = BookingProfile.GetCurrent();
            return Configuration.DataProviderExtender.ReportBookingMealsByDate(
                dataQuery,
                profile.BreakfastItemId,
                profile.BreakfastForChildrenItemId,
                profile.LunchItemId,
                profile.LunchForChildrenItemId,
                profile.DinnerItemId,
                profile.DinnerForChildrenItemId
                );
        }
    }
}
