/*
 * Groups booking details that share arrival, departure, location type and item so that a form can
 * edit them as one row. Setters for the shared fields write each new value into every wrapped
 * detail. While they do, the booking's EditingFromDetailByType flag is set to true, and a finally
 * block restores its earlier value, so nested edits keep the outer state. GroupKey on an instance
 * and the static GetGroupKey on a single detail build the same key string, so details can be
 * bucketed before they are wrapped. Quantity, ItemId and RateTypeName live only on the wrapper;
 * their setters leave the details untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Warehouse.Business.Entities;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    /// <summary>
    /// A view model that wraps a list of BookingDetail so that through a "Details" property the children can be edited
    /// together. Implements INotifyPropertyChanged.
    /// </summary>
    public class BookingDetailByType : INotifyPropertyChanged
    {
        /// <summary>
        /// Booking whose EditingFromDetailByType flag is raised around each write-through; every
        /// shared setter dereferences it.
        /// </summary>
        private readonly Booking booking;
        /// <summary>
        /// Own list built from the source sequence; Quantity starts as its count.
        /// </summary>
        private readonly List<BookingDetail> details;
        private DateTime? arrival;
        private DateTime? departure;
        private LocationsTag locationType;
        private long? locationTypeId;
        private string locationTypeName;
        private long quantity;
        private long itemId;
        private string rateTypeName;

        public BookingDetailByType(Booking booking, IEnumerable<BookingDetail> sourceDetails)
        {
            this.booking = booking;
            // The sequence must hold at least one detail, since the next line reads index 0 and
            // throws on an empty list.
            details = sourceDetails.ToList();
            var first = details[0];
            arrival = first.Arrival;
            departure = first.Departure;
            // Goes through the property rather than the field, so a non-null tag from the first
            // detail is also written back to every detail under the raised flag; the other fields
            // below are set directly, with no write-through and no event.
            LocationType = first.LocationType;
            locationTypeId = first.LocationTypeId;
            // Quantity is the number of wrapped details, e.g. three details of one type give 3.
            quantity = details.Count;
            itemId = first.ItemId;
            rateTypeName = first.RateTypeName;
        }

        /// <summary>The group of the one stay.</summary>
        public BookingDetailByType(Booking booking, BookingDetail sourceDetail) : this(booking, new[] { sourceDetail })
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<BookingDetail> Details
        {
            get { return details; }
        }

        public DateTime? Arrival
        {
            get { return arrival; }
            set
            {
                // An unchanged value causes no write to the details and no event.
                if (arrival == value) return;
                arrival = value;
                // The previous flag value is kept so an outer caller that had already raised it
                // still sees it raised afterwards.
                var oldEditingFromDetailByType = booking.EditingFromDetailByType;
                try
                {
                    booking.EditingFromDetailByType = true;
                    foreach (var d in details) d.Arrival = value;
                }
                finally
                {
                    booking.EditingFromDetailByType = oldEditingFromDetailByType;
                }

                // Raised only after every detail holds the new arrival.
                OnPropertyChanged();
            }
        }

        public DateTime? ArrivalDate
        {
            get { return Arrival?.Date; }
            set
            {
                // Keeps the current time of day; e.g. arrival at 14:00 plus a new date at midnight
                // gives the new date at 14:00. With no current arrival, or a null value, the value
                // is stored as given.
                var time = Arrival?.TimeOfDay;
                if (value != null && time != null)
                    Arrival = value.Value.Add(time.Value);
                else
                    Arrival = value;
            }
        }

        public DateTime? ArrivalTime
        {
            get { return Arrival; }
            // Keeps the current date and takes only the time of day from the value; with no
            // current arrival the whole value, date included, is used.
            set
            {
                var date = Arrival?.Date;
                if (value != null && date != null)
                    Arrival = date.Value.Add(value.Value.TimeOfDay);
                else
                    Arrival = value;
            }
        }

        public DateTime? Departure
        {
            get { return departure; }
            set
            {
                // Same rules as Arrival: unchanged values are ignored and the flag is restored
                // afterwards.
                if (departure == value) return;
                departure = value;
                var oldEditingFromDetailByType = booking.EditingFromDetailByType;
                try
                {
                    booking.EditingFromDetailByType = true;
                    foreach (var d in details) d.Departure = value;
                }
                finally
                {
                    booking.EditingFromDetailByType = oldEditingFromDetailByType;
                }

                OnPropertyChanged();
            }
        }

        public DateTime? DepartureDate
        {
            get { return Departure?.Date; }
            set
            {
                // Same date-keeping logic as ArrivalDate, applied to departure.
                var time = Departure?.TimeOfDay;
                if (value != null && time != null)
                    Departure = value.Value.Add(time.Value);
                else
                    Departure = value;
            }
        }

        public DateTime? DepartureTime
        {
            get { return Departure; }
            set
            {
                // Same time-keeping logic as ArrivalTime, applied to departure.
                var date = Departure?.Date;
                if (value != null && date != null)
                    Departure = date.Value.Add(value.Value.TimeOfDay);
                else
                    Departure = value;
            }
        }

        public LocationsTag LocationType
        {
            get { return locationType; }
            set
            {
                // Writes the tag into each detail under the raised flag; this setter raises no
                // PropertyChanged.
                if (locationType == value) return;
                locationType = value;
                var oldEditingFromDetailByType = booking.EditingFromDetailByType;
                try
                {
                    booking.EditingFromDetailByType = true;
                    foreach (var d in details) d.LocationType = value;
                }
                finally
                {
                    booking.EditingFromDetailByType = oldEditingFromDetailByType;
                }
            }
        }

        public long? LocationTypeId
        {
            get { return locationTypeId; }
            set
            {
                if (locationTypeId == value) return;
                locationTypeId = value;
                var oldEditingFromDetailByType = booking.EditingFromDetailByType;
                try
                {
                    booking.EditingFromDetailByType = true;
                    foreach (var d in details) d.LocationTypeId = value;
                }
                finally
                {
                    booking.EditingFromDetailByType = oldEditingFromDetailByType;
                }

                OnPropertyChanged();
            }
        }

        public string LocationTypeName
        {
            get
            {
                // Resolves the name in turn from the cached name, then the current tag, then a
                // cache lookup by LocationTypeId; a null or non-positive id skips the lookup.
                if (locationTypeName == null && locationType != null) locationTypeName = locationType.Name;
                if (locationTypeName == null)
                    if (LocationTypeId > 0)
                    {
                        // Going through the setter also pushes the looked-up tag into every
                        // detail.
                        LocationType = LocationsTag.Cache.GetById(LocationTypeId.Value);
                        locationTypeName = locationType?.Name;
                    }

                // Callers get an empty string, never null, when no name can be found.
                return locationTypeName ?? string.Empty;
            }
            set
            {
                if (locationTypeName == value) return;
                locationTypeName = value;
                var oldEditingFromDetailByType = booking.EditingFromDetailByType;
                try
                {
                    booking.EditingFromDetailByType = true;
                    // Writes the name into each detail, with the same flag handling as the other
                    // shared setters.
                    foreach (var d in details) d.LocationTypeName = value;
                }
                finally
                {
                    booking.EditingFromDetailByType = oldEditingFromDetailByType;
                }

                OnPropertyChanged();
            }
        }

        public long Quantity
        {
            get { return quantity; }
            set
            {
                // Only the wrapper's count changes; the details list is not resized.
                if (quantity == value) return;
                quantity = value;
                OnPropertyChanged();
            }
        }

        public long ItemId
        {
            get { return itemId; }
            set
            {
                if (itemId == value) return;
                itemId = value;
                OnPropertyChanged();
            }
        }

        public string RateTypeName
        {
            get { return rateTypeName; }
            set
            {
                if (rateTypeName == value) return;
                rateTypeName = value;
                OnPropertyChanged();
            }
        }

        public string GroupKey
        {
            // Dates use the yyyyMMddTHHmmss format and null parts add empty text; e.g. no
            // departure, LocationTypeId 7 and ItemId 12 give "<arrival>;;7;12". It must match
            // GetGroupKey for grouping to work.
            get { return Arrival?.ToString("yyyyMMddTHHmmss") + ";" + Departure?.ToString("yyyyMMddTHHmmss") + ";" + LocationTypeId + ";" + ItemId; }
        }

        // Here we DO want to overwrite the location name if the tag is not found.
        // The boolean return tells whether the tag is valid.

        public bool LocationTypeEvaluate(LocationsTag locationType)
        {
            // Each of the three setters writes through to the details; a null tag yields id -1 and
            // an empty name, and the method returns false.
            LocationType = locationType;
            LocationTypeId = locationType != null ? locationType.Id : -1;
            LocationTypeName = locationType?.Name ?? string.Empty;
            return locationType != null;
        }

        public void RateTypeEvaluate(string name, long id)
        {
            // Both values stay on the wrapper only; no detail is changed.
            ItemId = id;
            RateTypeName = name;
        }

        public static string GetGroupKey(BookingDetail d)
        {
            // Same layout as GroupKey, so a detail's key equals the key of the wrapper built from
            // it.
            return d.Arrival?.ToString("yyyyMMddTHHmmss") + ";" + d.Departure?.ToString("yyyyMMddTHHmmss") + ";" + d.LocationTypeId + ";" + d.ItemId;
        }

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // CallerMemberName supplies the name of the calling setter.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
