/*
 * A booking line on top of a priced outgoing operation detail. Arrival and departure, guest
 * counts, guest partner ids, rate type name and booking status are kept as keyed operation
 * properties, while the room id and name are database columns. Date and time views each rewrite
 * one half of a stored timestamp and keep the other half. Room and room type names are filled in
 * lazily and then kept. The evaluate methods set room type, room and rate, and the rate can be
 * overridden by a matching price rule. Before the base commit, duplicate single-valued properties
 * are pruned, and the status methods stamp the current time and then set the status.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.AdvancedOperations.Business.Bookings;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    public class BookingDetail : PriceOutOperationDetail
    {
		public BookingDetail()
		{
			sign = 0;
			lotId = 1;
		}

		[JsonIgnore]
		public DateTime? Arrival
		{
			get { return GetDateTimePropertyValue(AOProperties.Arrival); }
			set
			{
				// Change notification is raised only when SetPropertyValue reports that the stored
				// value changed.
				if(SetPropertyValue(AOProperties.Arrival, value))
				{
					OnPropertyChanged(nameof(Arrival));
				}
			}
		}

		[JsonIgnore]
		public DateTime? ArrivalDate
		{
			get 
			{
				DateTime? a = Arrival;

				// Drops the time of day, so editors bound here see only the calendar date.
				return a == null ? null : (DateTime?)a.Value.Date;
			}
			set 
			{
				// Keeps the stored time of day: if Arrival holds 14:30 and a new date is set, the
				// result is the new date at 14:30. When Arrival is empty or the value is null, the
				// value is stored as given, including its own time.
				DateTime? a = Arrival;
				TimeSpan? t = a == null ? null : (TimeSpan?)a.Value.TimeOfDay;

				if (value != null && t != null)
				{
					Arrival = value.Value.Add(t.Value);
				}
				else
				{
					Arrival = value;
				}
			}
		}

		[JsonIgnore]
		public DateTime? ArrivalTime
		{
			get { return Arrival; }
			set
			{
				// Keeps the stored date and takes only the time of day from the value: a stored
				// day at 10:00 set to 16:45 becomes the same day at 16:45.
				DateTime? a = Arrival;
				DateTime? d = a == null ? null : (DateTime?)a.Value.Date;
				
				if (value != null && d != null)
				{
					Arrival = d.Value.Add(value.Value.TimeOfDay);
				}
				else
				{
					Arrival = value;
				}
			}
		}

		[JsonIgnore]
		public DateTime? Departure
		{
			get { return GetDateTimePropertyValue(AOProperties.Departure); }
			set
			{
				if (SetPropertyValue(AOProperties.Departure, value))
				{
					OnPropertyChanged(nameof(Departure));
				}
			}
		}

		[JsonIgnore]
		public DateTime? DepartureDate
		{
			get
			{
				DateTime? a = Departure;

				// Same date and time split as for Arrival, applied to the departure timestamp.
				return a == null ? null : (DateTime?)a.Value.Date;
			}
			set
			{
				DateTime? a = Departure;
				TimeSpan? t = a == null ? null : (TimeSpan?)a.Value.TimeOfDay;

				if (value != null && t != null)
				{
					Departure = value.Value.Add(t.Value);
				}
				else
				{
					Departure = value;
				}
			}
		}

		[JsonIgnore]
		public DateTime? DepartureTime
		{
			get { return Departure; }
			set
			{
				DateTime? a = Departure;
				// Keeps the departure date and replaces only its time of day, as ArrivalTime does
				// for arrival.
				DateTime? d = a == null ? null : (DateTime?)a.Value.Date;

				if (value != null && d != null)
				{
					Departure = d.Value.Add(value.Value.TimeOfDay);
				}
				else
				{
					Departure = value;
				}
			}
		}

		/// <summary>
		/// The held tag and LocationTypeId are separate: setting one does not update the other, and
		/// LocationTypeEvaluate sets both.
		/// </summary>
		private LocationsTag locationType;
		private string locationTypeName;
		[JsonIgnore]
		public LocationsTag LocationType
		{
			get { return locationType; }
			set { locationType = value; }
		}

		[JsonIgnore]
		public long? LocationTypeId
		{
			get { return GetIntPropertyValue(AOProperties.LocationType); }
			set
			{
				if (SetPropertyValue(AOProperties.LocationType, value))
				{
					OnPropertyChanged(nameof(LocationTypeId));
				}
			}
		}

		[JsonIgnore]
		public string LocationTypeName
		{
			get 
			{
				// The name is resolved in this order: the kept name, then the held tag, then the
				// tag cache by id. A miss leaves the field null, so the next read tries again.
				// Once found, the name is not refreshed when LocationTypeId changes.
				if(locationTypeName == null && LocationType != null)
				{
					locationTypeName = LocationType.Name;
				}

				if (locationTypeName == null)
				{
					long? id = LocationTypeId;

					if (id > 0)
					{
						locationTypeName = LocationsTag.Cache.GetById(id.Value)?.Name;
					}
				}

				return locationTypeName ?? string.Empty;
			}
			set
			{
				if (locationTypeName != value)
				{
					locationTypeName = value;

					OnPropertyChanged(nameof(LocationTypeName));
				}
			}
		}

		private Location location;
		/// <summary>
		/// A value of -1 means no room; IsServiceReservation and IsLocationDependent test for a
		/// positive id.
		/// </summary>
		private long locationId = -1;
		private string locationName;

		[JsonIgnore]
		public Location Location
		{
			get { return location; }
			set { location = value; }
		}

		[DbColumn(DataField.LocationId)]
		public long LocationId
		{
			get { return locationId; }
			set
			{
				if (locationId != value)
				{
					locationId = value;

					OnPropertyChanged(nameof(LocationId));
				}
			}
		}

		[DbColumn(DataField.LocationName)]
		public string LocationName
		{
			get 
			{
				// Resolved like LocationTypeName: the kept name, then the held Location, then the
				// location cache by id. An empty string is returned instead of null.
				if (locationName == null && Location != null)
				{
					locationName = Location.Name;
				}

				if (locationName == null && locationId > 0)
				{
					locationName = Location.Cache.GetById(locationId)?.Name;
				}

				return locationName ?? string.Empty;
			}
			set
			{
				if (locationName != value)
				{
					locationName = value;

					OnPropertyChanged(nameof(LocationName));
				}
			}
		}

		[JsonIgnore]
		public long? Adults
		{
			get { return GetIntPropertyValue(AOProperties.Adults); }
			set
			{
				if (SetPropertyValue(AOProperties.Adults, value))
				{
					OnPropertyChanged(nameof(Adults));
				}
			}
		}

		[JsonIgnore]
		public long? Children
		{
			get { return GetIntPropertyValue(AOProperties.Children); }
			set
			{
				if (SetPropertyValue(AOProperties.Children, value))
				{
					OnPropertyChanged(nameof(Children));
				}
			}
		}

		[JsonIgnore]
		public long[] GuestsIds
		{
			get { return GetIntPropertiesValues(AOProperties.Partners); }
			set
			{
				if (SetPropertiesValues(AOProperties.Partners, value))
				{
					// Clears the kept guest string so that Guests rebuilds it from the new ids.
					guests = null;

					OnPropertyChanged(nameof(GuestsIds));
					OnPropertyChanged(nameof(Guests));
				}
			}
		}

		private string guests;
		[JsonIgnore]
		public string Guests
		{
			get
			{
				// Ids missing from the partner cache are skipped: with ids 3 and 7 and only 3
				// cached, the result is just the name of partner 3. The string is kept until
				// GuestsIds is set again.
				return guests ?? (guests = string.Join(", ", GuestsIds.Select(a => Partner.Cache.GetById(a)).Where(a => a != null).Select(a => a.Name)));
			}
		}

		[JsonIgnore]
		public string RateTypeName
		{
			get { return GetStringPropertyValue(AOProperties.RateTypeName); }
			set
			{
				if (SetPropertyValue(AOProperties.RateTypeName, value))
				{
					OnPropertyChanged(nameof(RateTypeName));
				}
			}
		}

		[JsonIgnore]
		public BookingStatus BookingStatus
		{
			get 
			{
				long? a = GetIntPropertyValue(AOProperties.BookingStatus);

				// A line with no stored status reads as Booked.
				return a == null ? BookingStatus.Booked : (BookingStatus)a.Value;
			}
			set
			{
				if (SetPropertyValue(AOProperties.BookingStatus, (long)value))
				{
					OnPropertyChanged(AOProperties.BookingStatus);
				}
			}
		}

		/// <summary>The stay's item, quantity, room and first day, under the names the booking operation page reads them by.</summary>
		public long ProductId => ItemId;
		public double ProductQuantity => Quantity;
		public long ResourceId => LocationId;
		/// <summary>
		/// Null when no arrival is set; otherwise the arrival's date without its time.
		/// </summary>
		public DateTime? SaleDate => Arrival?.Date;

		/// <summary>A line that books neither a room nor a room type: a service booked with the stays.</summary>
		public bool IsServiceReservation => LocationId <= 0 && !(LocationTypeId > 0);

		/// <summary>A stay billed by its time: it has both its arrival and its departure; such a stay can be split in two.</summary>
		public bool IsTimeDependent => Arrival.HasValue && Departure.HasValue;
		public bool CanBeSplitted => IsTimeDependent;

		/// <summary>A stay in a room: it can be checked out.</summary>
		public bool IsLocationDependent => LocationId > 0;

		/// <summary>A stay not checked in yet: it can be checked in.</summary>
		public bool ProductTrackStockLevel => BookingStatus == BookingStatus.Booked || BookingStatus == BookingStatus.Reservation || BookingStatus == BookingStatus.PaidInAdvance;

		/// <summary>The stay's room type and room, as the booking operation page lists the stays to choose from.</summary>
		public string GetIdentificationName () => string.Concat (LocationTypeName, ": ", LocationName);

		/// <summary>
		/// The owning booking document, set by the caller and not serialized through Parent.
		/// </summary>
		Booking bookingDocument;

		[JsonIgnore]
		public Booking Parent
		{
			get { return bookingDocument; }
			set { bookingDocument = value; }
		}

		public override void CommitProperties(Operation operation, bool trackChanges, bool annulling, Func<OperationDetail, OperationProperty, bool> trackDetailIdChange = null)
		{
			if(properties != null)
			{
				// Walks backwards so that RemoveAt does not shift entries not yet visited. For a
				// listed key with entries at indexes 0 and 1, index 1 is removed first and index 0
				// then has no twin, so the earliest entry survives.
				for(int i = properties.Count - 1; i >= 0 ; --i)
				{
					OperationProperty property = properties[i];
					// Partner entries with no id are dropped. Partners is not in the single-valued
					// key list, so several guests stay.
					bool removeProperty = property.Key == AOProperties.Partners && property.IntValue == null;

					if(!removeProperty && property.Key.IsIn(new string[] { AOProperties.BookingStatus, AOProperties.CheckIn, AOProperties.CheckOut, AOProperties.NoShow, AOProperties.Cancellation, AOProperties.Adults, AOProperties.Arrival, AOProperties.Departure, AOProperties.RateTypeName }) && properties.Any(a => a.Key == property.Key && a != property))
					{
						removeProperty = true;
					}

					if (removeProperty)
					{
						properties.RemoveAt(i);

						// Removed entries that were already saved are deleted at once, before the
						// base commit runs.
						if (property.Id > 0)
						{
							OperationProperty.Delete(property.Id);
						}
					}
				}
			}

			base.CommitProperties(operation, trackChanges, annulling, trackDetailIdChange);
		}

		public bool LocationTypeEvaluate(LocationsTag locationType)
		{
			LocationType = locationType;

			// A null tag stores -1 and an empty name, and the method returns false.
			LocationTypeId = locationType?.Id ?? -1;
			LocationTypeName = locationType?.Name ?? string.Empty;

			return locationType != null;
		}

		public bool LocationEvaluate(Location location, BookingProfile profile)
		{
			// A null room stores -1 and an empty name and returns false before the held Location
			// or the room type is touched.
			LocationId = location?.Id ?? -1;
			LocationName = location?.Name ?? string.Empty;

			if (location == null)
			{
				return false;
			}

			Location = location;

			// The current room type is kept only if it is set and attached to this room. Otherwise
			// the profile's type for the room is used when positive, and if the profile gives none
			// the old type stays. The profile must be non-null on this path.
			if (LocationTypeId == null || LocationTypeId <= 0 || LocationsTag.ConnectionCache.CheckIfAssigned(location.Id, LocationTypeId.Value, TagConnectionType.Attached) == false)
			{
				long locationType = profile.GetLocationType(location.Id);

				if(locationType > 0)
				{
					LocationTypeEvaluate(LocationsTag.Cache.GetById(locationType));
				}
			}

			return true;
		}

		public bool CheckLocationCanBeReplaced(Location newLocation, BookingProfile profile, out string recreationWarning)
		{
			recreationWarning = string.Empty;

			// The new room is dereferenced, so it must not be null. An unchanged room, or
			// numbering not kept per location, needs no further check.
			if (LocationId == newLocation.Id)
			{
				return true;
			}

			if (!BusinessDomain.AppConfiguration.DocumentNumbersPerLocation)
			{
				return true;
			}

			Location oldLocation = Location.Cache.GetById(locationId);

			// Rooms that are sub-locations of the same parent can be swapped freely. Any other
			// move, including one from a room not in the cache, yields false with a warning.
			if (oldLocation != null && oldLocation.IsSubLocation && newLocation.IsSubLocation && oldLocation.ParentId == newLocation.ParentId)
			{
				return true;
			}

			recreationWarning = string.Format(Translator.GetString("{0} of the same category (DA/NU-70)", "Booking_NU-70"), profile.LocationSingleName, Translator.GetString("receipt (SI_1-5)", null), Translator.GetString("proforma invoice (SI_1-230)", null), Translator.GetString("advance payment receipt (SI_1-258)", null));

			return false;
		}

		public bool RateTypeEvaluate(string name, long rateItemId)
		{
			RateTypeName = name;

			// The returned flag reflects only this item evaluation, not the price adjustment
			// below.
			bool isEvaluated = ItemEvaluate( new ItemEvaluateArgs { Item = Item.Cache.GetById(rateItemId) });
			
			if( UsesConstantPrice )
			{
				return isEvaluated;
			}

			// For lines without a constant price, a matching price rule replaces the base price,
			// rounded by Currency.Round. Without a match, the price set by ItemEvaluate stays.
			double? baseRateAdjustment = GetBaseRateAdjustment(LocationTypeId, ItemId);

			if (baseRateAdjustment != null)
			{
				OriginalPriceOut = Currency.Round(baseRateAdjustment.Value);
			}

			return isEvaluated;
		}

		public static double? GetBaseRateAdjustment(long? locationTypeId, long rateItemId)
		{
			if(locationTypeId == null || locationTypeId.Value <= 0 || rateItemId <= 0)
			{
				return null;
			}

			// Builds a template rule with a room type condition, a rate item condition, a base
			// rate action and the InvoiceOut operation, to be compared against every cached rule.
			PriceRule priceRule = new PriceRule();
			priceRule.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.mestoTag, new object[] { locationTypeId }, false));
			priceRule.Conditions.Add(new PriceRuleCondition(PriceRuleCondition.ConditionType.rateItem, new object[] { rateItemId }, false));
			priceRule.Actions.Add(new PriceRuleAction(PriceRuleAction.ActionType.baseRateAdjustment));
			priceRule.Operations.Add(OperationType.InvoiceOut);

			// Among the matching rules the highest priority wins. Its first action's first value
			// is converted to a double.
			PriceRule foundRule =  PriceRule.Cache.GetAll().Where(a => a.IsEqual(priceRule, false, true)).OrderByDescending(a => a.Priority).FirstOrDefault();

			if(foundRule != null)
			{
				return Convert.ToDouble(foundRule.Actions[0].Values[0]);
			}

			return null;
		}

		public void CheckIn()
		{
			// The timestamp is stored without a change notification; only the status setter raises
			// one.
			SetPropertyValue(AOProperties.CheckIn, BusinessDomain.Now);

			BookingStatus = BookingStatus.CheckedIn;

			// Marks the room's booking status property with 1, creating the property if the room
			// has none, and commits it at once, apart from the booking's own save.
			LocationsProperty locationsProperty = LocationsProperty.Cache.Get(locationId).OfType<LocationBookingStatusProperty>().FirstOrDefault();

			if (locationsProperty == null)
			{
				locationsProperty = new LocationBookingStatusProperty();
				locationsProperty.LocationId = locationId;
			}

			locationsProperty.IntValue = 1;
			locationsProperty.CommitChanges();
		}

		public void CheckOut()
		{
			// Check-out stamps the time and changes the status but leaves the room's booking
			// status property untouched.
			SetPropertyValue(AOProperties.CheckOut, BusinessDomain.Now);

			BookingStatus = BookingStatus.CheckedOut;
		}

		public void NoShow()
		{
			SetPropertyValue(AOProperties.NoShow, BusinessDomain.Now);

			BookingStatus = BookingStatus.NoShow;
		}

		public void Cancelled()
		{
			SetPropertyValue(AOProperties.Cancellation, BusinessDomain.Now);

			BookingStatus = BookingStatus.Cancelled;
		}

		public void MakeBlocking()
		{
			// Rate evaluation runs first because it may set OriginalPriceOut; the manual flag and
			// the zero price that follow override that result.
			RateTypeEvaluate("blok", 1);
			ManualSalePrice = true;
			OriginalPriceOut = 0;
			BookingStatus = BookingStatus.Blocking;
		}
	}
}
