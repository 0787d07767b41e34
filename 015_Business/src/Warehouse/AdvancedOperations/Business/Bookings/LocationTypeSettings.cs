/*
 * Booking settings for one location type, held in BookingProfile.LocationTypesSettings: the tag id
 * that identifies the type, the maximum adults, and the snapshot of location ids that
 * CheckLocationsChangeForLocationTypes compares against.
 */
namespace Warehouse.AdvancedOperations.Business.Bookings
{
    using System;

    public class LocationTypeSettings : ICloneable
    {
        public const int DEFAULT_MAX_ADULTS = 1;

        long tagId;
        int maxAdults;
        /// <summary>
        /// Null means no snapshot has been taken yet, which differs from an empty array.
        /// </summary>
        long[] locationIds;
        
        public LocationTypeSettings()
        {
        }

        public long TagId
        {
            get { return this.tagId; }
            set { this.tagId = value; }
        }

        /// <summary>The location type's tag, under the name the booking operation page reads it by.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public long LocationTypeId => TagId;

        public int MaxAdults
        {
            get { return this.maxAdults; }
            set { this.maxAdults = value; }
        }

        public long[] LocationIds
        {
            get { return this.locationIds; }
            set { this.locationIds = value; }
        }

        public object Clone()
        {
            // MemberwiseClone copies the reference, so the clone shares the same LocationIds array
            // as the original.
            var ret = (LocationTypeSettings)this.MemberwiseClone();

            return ret;
        }
    }
}
