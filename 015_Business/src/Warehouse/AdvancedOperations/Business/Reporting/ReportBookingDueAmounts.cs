/*
 * Defines the booking due amounts report, with filters on partner name, arrival and departure
 * dates, partner, location and operation user, plus a default sort order. The booking profile is
 * read once in the constructor and is used only to word the location filter labels, so later
 * profile changes do not reach an existing instance.
 */
using System;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Reporting
{
    public class ReportBookingDueAmounts : ReportQueryBase
    {
        private BookingProfile _profile;

        public ReportBookingDueAmounts()
        {
            _profile = BookingProfile.GetCurrent();

            Name = Translator.GetString("REPORT_PB", null);

            AppendFilter(new FilterRange(false, true, DataFilterLabel.FirstName, DataField.PartnerName));
            AppendFilter(new FilterDateRange(false, true, DataFilterLabel.IncludeArrivalUpTo, DataField.ReservationArriveOut));
            AppendFilter(new FilterDateRange(false, true, DataFilterLabel.IncludeDepartureUpTo, DataField.ReservationDepartOut));
            AppendFiltersForPartner(false, true);
            // The labels are built by formatting translated patterns with the profile's singular
            // or plural location name and then upper-casing the first letter.
            AppendFiltersForLocation(true, false, true, false, 
                _profile.LocationSingleName.ToFirstUpper(),
                String.Format(Translator.GetString("STAY_IN_1", ResourceStrings.GetString(-936635433)), _profile.LocationPluralName).ToFirstUpper(),
                String.Format(Translator.GetString("ONLY_IN_1", ResourceStrings.GetString(-936573393)), _profile.LocationSingleName).ToFirstUpper(),
                false, true);
            AppendFiltersForOperationUser(false, false);

            // Rows sort by partner name, then by arrival, departure, partner comment and document
            // number.
            AppendOrder(new Order(
                DataField.PartnerName,
                DataField.ReservationArriveOut,
                DataField.ReservationDepartOut,
                DataField.PartnerComment,
                DataField.DocumentNumber
                ));
        }

        public override string HelpFile
        {
            get { return "advanced_operations.chm::/advanced_operations_reports_2.htm"; }
        }

        public override string ReportType
        {
            get { return "ReportBookingDueAmounts"; }
        }

        public override string ReportTypeName
        {
            get { return "Booking Due Amounts"; }
        }

        public override DataQueryResult ExecuteReport(DataQuery dataQuery)
        {
            // Only the query and two fixed keys go to the data provider; the profile is not
            // passed.
            return Configuration.DataProviderExtender.ReportBookingDueAmounts(
                dataQuery,
                "TYPE_IN",
                "KICKBACK");
        }
    }
}
