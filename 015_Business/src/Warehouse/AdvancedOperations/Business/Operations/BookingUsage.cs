/*
 * Row object for booking usage whose DbColumn attributes map a detail id, arrival, departure,
 * booking status, location type id and location. GetAllUsages loads the rows for a time window
 * through the data provider extender and keeps only the first row for each detail id. When
 * location tag ids are given, it replaces the location type of each row that has a location with
 * the type mapped from that location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    /// <summary>
    /// Simple POCO class that holds data about detail booking statuses. Used for maintaining booking usages. NOT for sales or bookings.
    /// </summary>
    public class BookingUsage
    {
        private long detailId;
        private DateTime? arrival;
        private DateTime? departure;
        private BookingStatus bookingStatus;
        private long? locationTypeId;
        private long locationId;

        public BookingUsage()
        {
        }

        [DbColumn(DataField.DetailId)]
        public long DetailId
        {
            get { return detailId; }
            set { detailId = value; }
        }

        [DbColumn(DataField.DateArrival)]
        public DateTime? Arrival
        {
            get { return arrival; }
            set { arrival = value; }
        }

        [DbColumn(DataField.DateDeparture)]
        public DateTime? Departure
        {
            get { return departure; }
            set { departure = value; }
        }

        [DbColumn(DataField.BookingDetailStatus)]
        public BookingStatus BookingStatus
        {
            get { return bookingStatus; }
            set { bookingStatus = value; }
        }

        [DbColumn(DataField.LocationTypeId)]
        public long? LocationTypeId
        {
            get { return locationTypeId; }
            set { locationTypeId = value; }
        }

        [DbColumn(DataField.LocationId)]
        public long LocationId
        {
            get { return locationId; }
            set { locationId = value; }
        }

        // Query for all booking usages in the FROM - TO window. Usages with a repeated detail id are skipped.
        // The locationTagIds are used to inject proper location types to the usages retrieved from their locations.
        public static IEnumerable<BookingUsage> GetAllUsages(DateTime? from, DateTime? to, long[] locationTagIds = null)
        {
            // Holds the detail ids already seen; the side-effecting filter works because ToList
            // runs it once, in order. E.g. ids 4, 4, 9 keep the first 4 and the 9.
            var usages = new HashSet<long>();
            var result = Configuration.DataProviderExtender.GetAllBookingUsages<BookingUsage>(from, to, PropertyName.DetailId, PropertyName.DetailDate, PropertyName.DateArrival, PropertyName.DateDeparture).Where(a =>
            {
                if (usages.Contains(a.DetailId)) return false;
                usages.Add(a.DetailId);
                return true;
            }).ToList();

            // With no rows or no tag ids, each row keeps the location type the query returned.
            if (result.Count > 0 && locationTagIds != null && locationTagIds.Length > 0)
            {
                // Only positive location ids, each listed once, are sent for mapping.
                var locationIds = result.Where(a => a.LocationId > 0).Select(a => a.LocationId).Distinct().ToArray();
                if (locationIds.Length > 0)
                {
                    var locationTypes = Configuration.DataProviderExtender.GetLocationTypeMappings(locationIds, locationTagIds);
                    foreach (var u in result)
                    {
                        if (u.LocationId > 0)
                        {
                            // A missing location leaves type at 0, so like any non-positive
                            // mapping it sets the row's type to null, overwriting the queried
                            // value.
                            locationTypes.TryGetValue(u.LocationId, out var type);
                            u.LocationTypeId = type > 0 ? type : (long?)null;
                        }
                    }
                }
            }

            return result;
        }

        public override string ToString()
        {
            // Compact one-line form of all six fields, e.g. for logging.
            return string.Format("A:({0} - {1}), T:{2}, L:{3}, D:{4}, S:{5}", Arrival, Departure, LocationTypeId, LocationId, DetailId, BookingStatus);
        }
    }
}
