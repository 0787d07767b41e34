/*
 * Defines the housekeeping report over locations. The constructor reads the current booking
 * profile once, then names the report. It registers a free-code search, location filters labelled
 * from the profile's location names, and a booking-status choice, and it sorts rows by location
 * ID. ExecuteReport passes the query to Configuration.DataProviderExtender.ReportHousekeeping
 * together with the profile's location type tag IDs, the booking status property's type ID as
 * text, fixed view and field names, and the same three location labels the constructor builds.
 */
using System;
using System.Linq;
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
    /// Custom report H
    /// </summary>
    public class ReportHousekeeping : ReportQueryBase
    {
        /// <summary>
        /// This field is assigned only in the constructor. ExecuteReport later reads the profile
        /// object fetched at construction and does not call GetCurrent again.
        /// </summary>
        private readonly BookingProfile _bookingProfile;

        /// <summary>
        /// Custom report H Constructor
        /// </summary>
        public ReportHousekeeping()
        {
            // This call must come before the location filters below, which read LocationSingleName
            // and LocationPluralName from the profile.
            _bookingProfile = BookingProfile.GetCurrent();

            Name = Translator.GetString("Housekeeping report");

            AppendFilter(new Warehouse.Business.Reporting.FilterFind(false, false, DataFilterLabel.FreeCode, DataField.LocationFreeCode));
            // ExecuteReport passes three label strings built by the same expressions as these.
            // Edit the wording in both places so the filter panel and the provider call keep
            // matching text.
            AppendFiltersForLocation(true, true, false, true, Str.ToFirstUpper(_bookingProfile.LocationSingleName), Str.ToFirstUpper(string.Format(Translator.GetString("Include {0} of type", ResourceStrings.GetString(-936635433)), _bookingProfile.LocationPluralName)), Str.ToFirstUpper(string.Format(Translator.GetString("Exclude {0} of type", ResourceStrings.GetString(-936573393)), _bookingProfile.LocationSingleName)), false, false);
            // InvalidValue is set in an object initializer, which runs after the FilterChoose
            // constructor, so -1 replaces whatever value that constructor left.
            AppendFilter(new Warehouse.Business.Reporting.FilterChoose<long>(false, true, LocationBookingStatusProperty.GetAllBaseFilters(), DataFilterLabel.BrowseStockDataStatusId, DataField.LocationBookingStatusID) { InvalidValue = -1 });

            // Location ID is the only sort key.
            AppendOrder(new Order(DataField.LocationID));
        }

        /// <summary>
        /// Custom report H Help File
        /// </summary>
        public override string HelpFile => "Reports/Housekeeping";

        /// <summary>
        /// Custom report H Report Type
        /// </summary>
        public override string ReportType => "ReportHousekeeping";

        /// <summary>
        /// Custom report H Name
        /// </summary>
        public override string ReportTypeName => "Housekeeping report";

        /// <summary>
        /// Custom report H Execute Report
        /// </summary>
        /// <param name="dataQuery">The data query</param>
        /// <returns></returns>
        public override Warehouse.Data.DataQueryResult ExecuteReport(Warehouse.Data.DataQuery dataQuery) => Configuration.DataProviderExtender.ReportHousekeeping(dataQuery, _bookingProfile.LocationTypesSettings.Select(ar => ar.TagId).ToList(), LocationBookingStatusProperty.StaticTypeId.ToString(), "VW_FREELOCATION", "v_S_FREELOCATIONS", "LocationQuantityOnHand", Str.ToFirstUpper(_bookingProfile.LocationSingleName), Str.ToFirstUpper(string.Format(Translator.GetString("Include {0} of type", ResourceStrings.GetString(-936635433)), _bookingProfile.LocationPluralName)), Str.ToFirstUpper(string.Format(Translator.GetString("Exclude {0} of type", ResourceStrings.GetString(-936573393)), _bookingProfile.LocationSingleName)));
    }
}
