/*
 * Holds the booking configuration: location naming, billing interval, arrival and departure
 * defaults, guest-count options, per-location-type, rate type and package settings, and the item
 * ids used for deposits and meals. Static members keep one locked, expiring cache of all profiles,
 * which the base class reads through the EntityCache override. GetCurrent returns the profile
 * whose id matches BookingConfiguration.Addin.BookingProfileId, or builds a new default one. Each
 * property setter returns early on an equal value and otherwise raises OnPropertyChanged. Location
 * queries read LocationTypesSettings and the tag caches; counts are memoized in roomCountsPerTypes
 * and cleared when that list is replaced or when CheckLocationsChangeForLocationTypes rewrites and
 * commits the stored location ids.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Entities;
namespace Warehouse.AdvancedOperations.Business.Bookings
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Warehouse.Business;
    using Warehouse.Business.Entities;
    using Warehouse.AdvancedOperations.Business.Operations;
    using Warehouse.Data;

    public class BookingProfile : XmlEntityBase<BookingProfile>
    {
        #region Static members
        /// <summary>
        /// Guards cachedEntities and cacheTimeout together, so a reader never pairs a new array
        /// with an old expiry or the reverse.
        /// </summary>
        static readonly object CacheLock = new object();
        /// <summary>
        /// Static, so every BookingProfile instance hands the same lock object to the base class
        /// through WriteLock.
        /// </summary>
        static readonly object Write_Lock = new object();

        /// <summary>
        /// Shared by all instances; GetEntityCache receives it together with cacheTimeout and
        /// decides what to return.
        /// </summary>
        static BookingProfile[] cachedEntities;
        static DateTime? cacheTimeout;

        protected override BookingProfile[] EntityCache
        {
            get
            {
                lock(CacheLock)
                {
                    // Reading inside the lock keeps the array and its timeout consistent while the
                    // setter may be replacing both.
                    return this.GetEntityCache(cachedEntities, cacheTimeout);
                }
            }

            set
            {
                lock(CacheLock)
                {
                    cachedEntities = value;
                    // The expiry is renewed on every assignment, so a freshly stored array is not
                    // judged by the previous timeout.
                    cacheTimeout = this.GetNextCacheRefresh(100000);
                }
            }
        }

        protected override object WriteLock
        {
            get { return Write_Lock; }
        }

        protected override string DatabaseCategory
        {
            get { return "md"; }
        }

        /// <summary>
        /// Static methods have no instance of their own, so they call the base instance methods
        /// (DeleteEntity, GetAllEntities) through this one.
        /// </summary>
        static readonly BookingProfile factory = new BookingProfile();

        public static void Delete(long id)
        {
            factory.DeleteEntity(id);
        }

        /// <summary>
        /// Lists only Daily and Hourly, in that order, each paired with its translated label for
        /// display.
        /// </summary>
        public static KeyValuePair<BillingInterval, string>[] GetAllBillingIntervals()
        {
            return new[]
            {
                new KeyValuePair<BillingInterval, string>(BillingInterval.Daily, Translator.GetString("BookingBillingIntervalDaily")),
                new KeyValuePair<BillingInterval, string>(BillingInterval.Hourly, Translator.GetString("BookingBillingIntervalHourly")),
            };
        }

        public static IEnumerable<BookingProfile> GetAll()
        {
            // Goes through factory, so the result comes from the shared cache handled by the
            // EntityCache override.
            return factory.GetAllEntities(true);
        }

        /// <summary>
        /// Get current booking profile. If none is configured, a new default one is returned.
        /// </summary>
        /// <returns></returns>
        public static BookingProfile GetCurrent()
        {
            // A configured id that matches no stored profile is treated the same as no
            // configuration at all.
            var current = GetAll().FirstOrDefault(a => a.Id == BookingConfiguration.Addin.BookingProfileId);

            if (current == null)
                current = new BookingProfile { Name = Translator.GetString("Default") };

            return current;
        }
        #endregion

        #region Properties

        string name;
        public string Name
        {
            get { return this.name; }
            set
            {
                // The equality check means assigning the current value raises no change
                // notification; the other setters follow the same pattern.
                if (name == value)
                {
                    return;
                }

                name = value;
                this.OnPropertyChanged("Name");
            }
        }

        string locationSingleName;
        public string LocationSingleCustomName
        {
            get { return this.locationSingleName; }
            set
            {
                if (locationSingleName == value)
                {
                    return;
                }

                locationSingleName = value;
                this.OnPropertyChanged("LocationSingleCustomName");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string LocationSingleName
        {
            get
            {
                // Whitespace-only custom names count as unset: a custom name of "  " yields the
                // translated "Location".
                if (!string.IsNullOrWhiteSpace(this.locationSingleName))
                {
                    return locationSingleName;
                }
                return this.LocationSingleDefaultName;
            }
            // Writes the custom field, so a value equal to the default is still stored as custom;
            // the notification names LocationSingleCustomName, not this property.
            set { this.LocationSingleCustomName = value; }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string LocationTypeSingleName => string.Format(Translator.GetString("{0} Type"), this.LocationSingleName);

        [Newtonsoft.Json.JsonIgnore]
        public string LocationTypePluralName => string.Format(Translator.GetString("{0} Types"), this.LocationPluralName);

        [Newtonsoft.Json.JsonIgnore]
        public string LocationSingleDefaultName => Translator.GetString("Location");

        string locationPluralName;
        public string LocationPluralCustomName
        {
            get { return this.locationPluralName; }
            set
            {
                if (locationPluralName == value)
                {
                    return;
                }

                locationPluralName = value;
                this.OnPropertyChanged("LocationPluralCustomName");
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public string LocationPluralName
        {
            get
            {
                // Same fallback as LocationSingleName: empty or whitespace custom text gives the
                // translated "Locations".
                if (!string.IsNullOrWhiteSpace(this.locationPluralName))
                {
                    return locationPluralName;
                }
                return this.LocationPluralDefaultName;
            }
            set { this.LocationPluralCustomName = value; }
        }

        /// <summary>The plural name of the locations (LocationPluralName), under the name the status chooser reads.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string LocationsName => LocationPluralName;

        [Newtonsoft.Json.JsonIgnore]
        public string LocationPluralDefaultName => Translator.GetString("Locations");

        /// <summary>
        /// Drives BookingSheetMinZoom and BookingSheetMaxZoom below.
        /// </summary>
        BillingInterval billingInterval;
        public BillingInterval BillingInterval
        {
            get { return this.billingInterval; }
            set
            {
                if (billingInterval == value)
                {
                    return;
                }

                billingInterval = value;
                this.OnPropertyChanged("BillingInterval");
            }
        }

        bool enableArrivalAndDepartureTimes = true;
        public bool EnableArrivalAndDepartureTimes
        {
            get { return this.enableArrivalAndDepartureTimes; }
            set
            {
                if (enableArrivalAndDepartureTimes == value)
                {
                    return;
                }

                enableArrivalAndDepartureTimes = value;
                this.OnPropertyChanged("EnableArrivalAndDepartureTimes");
            }
        }

        /// <summary>
        /// Kept as text; the setter does not check the format.
        /// </summary>
        string defaultArrivalTime = "15:00";
        public string DefaultArrivalTime
        {
            get { return this.defaultArrivalTime; }
            set
            {
                if (defaultArrivalTime == value)
                {
                    return;
                }

                defaultArrivalTime = value;
                this.OnPropertyChanged("DefaultArrivalTime");
            }
        }

        string defaultDepartureTime = "11:00";
        public string DefaultDepartureTime
        {
            get { return this.defaultDepartureTime; }
            set
            {
                if (defaultDepartureTime == value)
                {
                    return;
                }

                defaultDepartureTime = value;
                this.OnPropertyChanged("DefaultDepartureTime");
            }
        }

        bool enableNumberOfAdults = true;
        public bool EnableNumberOfAdults
        {
            get { return this.enableNumberOfAdults; }
            set
            {
                if (enableNumberOfAdults == value)
                {
                    return;
                }

                enableNumberOfAdults = value;
                this.OnPropertyChanged("EnableNumberOfAdults");
            }
        }

        bool enableNumberOfChildren;
        public bool EnableNumberOfChildren
        {
            get { return this.enableNumberOfChildren; }
            set
            {
                if (enableNumberOfChildren == value)
                {
                    return;
                }

                enableNumberOfChildren = value;
                this.OnPropertyChanged("EnableNumberOfChildren");
            }
        }

        /// <summary>
        /// Daily gives a zoom range of 3 to 150; any other interval, such as Hourly, gives 1 to 50.
        /// </summary>
        public int BookingSheetMinZoom => this.BillingInterval == BillingInterval.Daily ? 3 : 1;
        public int BookingSheetMaxZoom => this.BillingInterval == BillingInterval.Daily ? 150 : 50;

        /// <summary>
        /// Memo from location-type tag id to the number of locations carrying that tag, filled by
        /// GetLocationsCountForLocationType. Only replacing LocationTypesSettings or a committed
        /// change in CheckLocationsChangeForLocationTypes clears it; editing the list's items in
        /// place leaves earlier counts.
        /// </summary>
        readonly Dictionary<long, int> roomCountsPerTypes = new Dictionary<long, int>();

        List<LocationTypeSettings> locationTypesSettings;
        public List<LocationTypeSettings> LocationTypesSettings
        {
            // Created on first read, so callers always get a list and can add to it directly.
            get { return this.locationTypesSettings ?? (this.locationTypesSettings = new List<LocationTypeSettings>()); }
            set
            {
                if (locationTypesSettings == value)
                {
                    return;
                }

                locationTypesSettings = value;
                // A new list may hold other tag ids, so counts for the old one are dropped.
                this.roomCountsPerTypes.Clear();
                this.OnPropertyChanged(nameof(LocationTypesSettings));
            }
        }

        List<RateTypeSettings> rateTypesSettings;
        public List<RateTypeSettings> RateTypesSettings
        {
            get { return this.rateTypesSettings ?? (this.rateTypesSettings = new List<RateTypeSettings>()); }
            set
            {
                if (rateTypesSettings == value)
                {
                    return;
                }

                rateTypesSettings = value;
                this.OnPropertyChanged("RateTypesSettings");
            }
        }

        List<PackageSettings> packageSettings;
        public List<PackageSettings> PackageSettings
        {
            get { return this.packageSettings ?? (this.packageSettings = new List<PackageSettings>()); }
            set
            {
                if (packageSettings == value)
                {
                    return;
                }

                packageSettings = value;
                this.OnPropertyChanged("PackageSettings");
            }
        }

        long defaultDepositItemId;
        /// <summary>
        /// Id of item that should be used as deposit for bookings without rate type.
        /// </summary>
        public long DefaultDepositItemId
        {
            get { return this.defaultDepositItemId; }
            set
            {
                if (defaultDepositItemId == value)
                {
                    return;
                }

                defaultDepositItemId = value;
                this.OnPropertyChanged("DefaultDepositItemId");
            }
        }

        long depositDiscountItemId;
        /// <summary>
        /// Id of item that should be used as deposit discount when transforming deposit booking into well. Uses negative price of item.
        /// </summary>
        public long DepositDiscountItemId
        {
            get { return this.depositDiscountItemId; }
            set
            {
                if (depositDiscountItemId == value)
                {
                    return;
                }

                depositDiscountItemId = value;
                this.OnPropertyChanged("DepositDiscountItemId");
            }
        }

        long breakfastItemId;
        public long BreakfastItemId
        {
            get { return this.breakfastItemId; }
            set
            {
                if (breakfastItemId == value)
                {
                    return;
                }

                breakfastItemId = value;
                this.OnPropertyChanged("BreakfastItemId");
            }
        }

        long breakfastForChildrenItemId;
        public long BreakfastForChildrenItemId
        {
            get { return this.breakfastForChildrenItemId; }
            set
            {
                if (breakfastForChildrenItemId == value)
                {
                    return;
                }

                breakfastForChildrenItemId = value;
                this.OnPropertyChanged("BreakfastForChildrenItemId");
            }
        }

        long lunchItemId;
        public long LunchItemId
        {
            get { return this.lunchItemId; }
            set
            {
                if (lunchItemId == value)
                {
                    return;
                }

                lunchItemId = value;
                this.OnPropertyChanged("LunchItemId");
            }
        }

        long lunchForChildrenItemId;
        public long LunchForChildrenItemId
        {
            get { return this.lunchForChildrenItemId; }
            set
            {
                if (lunchForChildrenItemId == value)
                {
                    return;
                }

                lunchForChildrenItemId = value;
                this.OnPropertyChanged("LunchForChildrenItemId");
            }
        }

        long dinnerItemId;
        public long DinnerItemId
        {
            get { return this.dinnerItemId; }
            set
            {
                if (dinnerItemId == value)
                {
                    return;
                }

                dinnerItemId = value;
                this.OnPropertyChanged("DinnerItemId");
            }
        }

        long dinnerForChildrenItemId;
        public long DinnerForChildrenItemId
        {
            get { return this.dinnerForChildrenItemId; }
            set
            {
                if (dinnerForChildrenItemId == value)
                {
                    return;
                }

                dinnerForChildrenItemId = value;
                this.OnPropertyChanged("DinnerForChildrenItemId");
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns maximum number of adults for given location, taken from its capacity property or from settings of its location type.
        /// </summary>
        /// <returns>Maximum number of adults, or null if none is defined.</returns>
        public int? GetLocationMaxAdultsCapacity(long locationId, long? locationTypeId = null)
        {
            // A capacity property on the location itself wins over the type setting; e.g. a
            // location with capacity 4 returns 4 whatever its type allows. The cast to long? turns
            // a missing property into null so the type fallback runs.
            var maxCapacity = (long?) LocationsProperty.Cache.Get(locationId).FirstOrDefault(a => a.TypeId == LocationMaxCapacityProperty.StaticTypeId)?.IntValue;
            if (maxCapacity != null)
                return (int) maxCapacity;

            // When no type id is passed it is looked up; GetLocationType returns 0 for an untyped
            // location, which fails the check below and yields null.
            locationTypeId = locationTypeId ?? GetLocationType(locationId);
            if (locationTypeId > 0)
                return LocationTypesSettings.FirstOrDefault(a => a.TagId == locationTypeId)?.MaxAdults;

            return null;
        }

        /// <summary>
        /// Gets id of LocationsTag of first matching locationType that has been assigned to given Location.
        /// </summary>
        /// <param name="locationId">id of Location for which to search for location type.</param>
        /// <returns>Returns id of LocationsTag that is matching type of given Location, or 0 if no type has been assigned.</returns>
        public long GetLocationType(long locationId)
        {
            // The order of LocationTypesSettings decides which type wins when a location carries
            // several type tags; with no match FirstOrDefault gives 0.
            return LocationTypesSettings.Select(a => a.TagId).FirstOrDefault(
                a => LocationsTag.ConnectionCache.CheckIfAssigned(locationId, a, TagConnectionType.Location));
        }

        /// <summary>
        /// Returns all Locations that are defined in current LocationTypeSettings settings.
        /// </summary>
        /// <returns></returns>
        public List<Location> GetAllLocations()
        {
            // A location tagged with several types is fetched once per type; grouping by Id keeps
            // one copy, and the result is sorted by name.
            return this.LocationTypesSettings.SelectMany(a =>
                        {
                            long[] tags = { a.TagId };
                            return Location.GetAll(tagIds: tags);
                        })
                        .GroupBy(a => a.Id)
                        .Select(a => a.First())
                        .OrderBy(a => a.Name)
                        .ToList();
        }

        /// <summary>
        /// Returns all LocationTypes (LocationTags) that are defined in current LocationTypeSettings settings.
        /// </summary>
        /// <returns></returns>
        public List<LocationsTag> GetAllLocationTypes()
        {
            // Tags missing from the cache are dropped, and the rest are sorted by Code rather than
            // by settings order.
            return this.LocationTypesSettings.Select(a => LocationsTag.Cache.GetById(a.TagId))
                        .Where(a => a != null)
                        .OrderBy(a => a.Code)
                        .ToList();
        }

        /// <summary>
        /// Returns how many locations use location type.
        /// </summary>
        /// <param name="locationTypeId">id of location type for which to count locations.</param>
        /// <returns>Returns how many locations use location type.</returns>
        public int GetLocationsCountForLocationType(long locationTypeId)
        {
            var locationTagId = locationTypeId;

            // Non-positive ids and ids absent from the settings return 0 without querying
            // locations or touching the memo.
            if (locationTagId <= 0)
                return 0;

            if (this.LocationTypesSettings.All(a => a.TagId != locationTagId))
                return 0;

            // E.g. type 7 with five locations: the first call queries and stores 5, later calls
            // return 5 until the memo is cleared.
            if (roomCountsPerTypes.TryGetValue(locationTagId, out var cachedCount))
            {
                return cachedCount;
            }

            long[] tagIds = { locationTagId };
            int locationCount = Location.GetAll(tagIds: tagIds).Count;

            roomCountsPerTypes[locationTagId] = locationCount;

            return locationCount;
        }

        /// <summary>
        /// Checks for location changes inside location type lists.
        /// Returns true when there are some changes.
        /// </summary>
        /// <param name="updateConfiguration">if true it updates configuration online with location changes</param>
        /// <param name="errorMessage">if not null string of location changes</param>
        /// <returns></returns>
        public bool CheckLocationsChangeForLocationTypes(bool updateConfiguration, out string errorMessage, out Dictionary<long, long> addedLocationsToLocationTypeIds)
        {
            // Assigned first so callers get a non-null dictionary even from the early return.
            addedLocationsToLocationTypeIds = new Dictionary<long, long>();
            
            if(this.LocationTypesSettings == null)
            {
                errorMessage = null;
                return false;
            }
            
            bool wasChange = false;
            List<string> messages = new List<string>();
            foreach(var locationType in this.LocationTypesSettings)
            {
                var locationTag = LocationsTag.Cache.GetById(locationType.TagId);
                if(locationTag != null)
                {
                    long[] tagIds = { locationTag.Id };
                    var locations = Location.GetAll(tagIds: tagIds);
                    
                    if(locationType.LocationIds == null)
                    {
                        // The first run for a type only records the current locations as its
                        // snapshot, reports no messages, and marks the profile for saving.
                        locationType.LocationIds = locations.Select(a => a.Id).ToArray();
                        wasChange = true;
                    }
                    else
                    {
                        // Starts as the stored snapshot; each current location found in it is
                        // removed, so what remains are ids stored but no longer tagged. E.g.
                        // stored {1,2,3} and current {2,3,4}: 4 is reported added and {1} is left
                        // to be reported removed.
                        HashSet<long> matchedLocationIds = new HashSet<long>(locationType.LocationIds);
                        bool wasTypeChanged = false;
                        foreach(var location in locations)
                        {
                            if(matchedLocationIds.Contains(location.Id))
                            {
                                matchedLocationIds.Remove(location.Id);
                                continue;
                            }

                            messages.Add(string.Format(Translator.GetString("{0} '{1}' added to '{2}' type"), this.LocationSingleName, location.Name, locationTag.Name));
                            // Maps the added location to its type; a location added to several
                            // types keeps the last one visited.
                            addedLocationsToLocationTypeIds[location.Id] = locationTag.Id;
                            wasTypeChanged = true;
                        }
                        
                        foreach(var addedLocation in matchedLocationIds)
                        {
                            // The removed location may no longer exist, so its id stands in for
                            // the name.
                            var location = Location.Cache.GetById(addedLocation);
                            messages.Add(string.Format(Translator.GetString("{0} '{1}' removed from '{2}' type"), this.LocationSingleName, location?.Name ?? addedLocation.ToString(), locationTag.Name));
                        }

                        // Without updateConfiguration the snapshot stays as it was, so the same
                        // differences are reported again on the next call.
                        if(updateConfiguration && (matchedLocationIds.Count > 0 || wasTypeChanged))
                        {
                            locationType.LocationIds = locations.Select(a => a.Id).ToArray();
                            wasChange = true;
                        }
                    }
                }
            }
            
            if (wasChange)
            {
                // The counts may have changed with the locations, so the memo is cleared before
                // notifying and committing.
                this.roomCountsPerTypes.Clear();
                this.OnPropertyChanged("LocationTypesSettings");
                this.CommitChanges();
            }
            
            // The result follows the messages, not wasChange: a first-run snapshot is committed
            // but returns false with an empty string, while the early return gives null.
            errorMessage = string.Join(Environment.NewLine, messages);
            return messages.Count > 0;
        }
        #endregion
    }
}
