namespace Warehouse.Business.Entities
{
	/// <summary>A property of a location; a property of a known type is read by its own class.</summary>
	public class LocationsProperty : EntityProperty
	{
		private const string Table = "locationproperties";

		/// <summary>The properties of the locations read so far, by location.</summary>
		public static LocationsPropertyCache Cache { get; } = new LocationsPropertyCache ();

		public long LocationId { get => OwnerId; set => OwnerId = value; }

		public static List<LocationsProperty> GetAll (long locationId)
		{
			return Load (Table, Create, locationId, null);
		}

		private static LocationsProperty Create (long typeId)
		{
			return typeId == LocationMaxCapacityProperty.StaticTypeId ? new LocationMaxCapacityProperty () :
				typeId == LocationAddressProperty.StaticTypeId ? new LocationAddressProperty () :
				typeId == LocationBookingStatusProperty.StaticTypeId ? new LocationBookingStatusProperty () : new LocationsProperty ();
		}

		public void CommitChanges ()
		{
			Save (Table);
			Cache.Remove (LocationId);
		}
	}

	public class LocationsPropertyCache
	{
		private readonly System.Collections.Concurrent.ConcurrentDictionary<long, List<LocationsProperty>> properties =
			new System.Collections.Concurrent.ConcurrentDictionary<long, List<LocationsProperty>> ();

		public List<LocationsProperty> Get (long locationId)
		{
			return properties.GetOrAdd (locationId, LocationsProperty.GetAll);
		}

		public void Remove (long locationId)
		{
			properties.TryRemove (locationId, out _);
		}

		/// <summary>Forgets what was read (the table was changed elsewhere, by a sync).</summary>
		public void ClearRequest (bool clear)
		{
			if (clear)
				properties.Clear ();
		}
	}

	/// <summary>How many guests a location (a room) takes at most.</summary>
	public class LocationMaxCapacityProperty : LocationsProperty
	{
		public const long StaticTypeId = 1;

		public LocationMaxCapacityProperty ()
		{
			TypeId = StaticTypeId;
		}
	}

	/// <summary>The location (its IntValue) whose properties a location takes where it has none of its own, as a class of tables.</summary>
	public class ClassReferenceProperty : LocationsProperty
	{
		public const long StaticTypeId = 3;

		public ClassReferenceProperty ()
		{
			TypeId = StaticTypeId;
		}
	}

	/// <summary>The housekeeping state of a room (its IntValue): set to 1, occupied, when a guest checks in.</summary>
	public class LocationBookingStatusProperty : LocationsProperty
	{
		public const long StaticTypeId = 4;

		public LocationBookingStatusProperty ()
		{
			TypeId = StaticTypeId;
		}

		/// <summary>The statuses a location can be given (IntValue), with their translated names: a checked-in stay makes it occupied.</summary>
		public static KeyValuePair<int, string> [] GetAllBase ()
		{
			return new [] {
				new KeyValuePair<int, string> (0, Translator.GetString ("Free")),
				new KeyValuePair<int, string> (1, Translator.GetString ("Occupied")),
				new KeyValuePair<int, string> (2, Translator.GetString ("Dirty")),
				new KeyValuePair<int, string> (3, Translator.GetString ("Inspected")),
				new KeyValuePair<int, string> (4, Translator.GetString ("Unavailable"))
			};
		}

		/// <summary>The states of a room a report filters by, after "all" (-1): occupied (set at a check-in), out of order and open, as the bookings' statements name them.</summary>
		public static KeyValuePair<long, string> [] GetAllBaseFilters ()
		{
			return new [] {
				new KeyValuePair<long, string> (-1, Translator.GetString ("All")),
				new KeyValuePair<long, string> (1, Translator.GetString ("Occupied")),
				new KeyValuePair<long, string> (4, Translator.GetString ("Out of order")),
				new KeyValuePair<long, string> (5, Translator.GetString ("Open"))
			};
		}
	}

	/// <summary>The address of a location (where a waybill's goods leave from or arrive at), in StringValue.</summary>
	public class LocationAddressProperty : LocationsProperty
	{
		public const long StaticTypeId = 2;

		public LocationAddressProperty ()
		{
			TypeId = StaticTypeId;
		}
	}
}
