using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A place goods are kept and sold from: a store, a warehouse, a restaurant's hall.
	/// </summary>
	public partial class Location : ICacheableEntity<Location>, IPersistableEntity<Location>
	{
		public const long DefaultId = 1;

		private static readonly EntityTable<Location> table = new EntityTable<Location> ("objects",
			"Code", "Name", "Name2", "PriceGroup", "GroupID=GroupId", "Deleted", "Guid", "CurrencyID=CurrencyId", "ParentID=ParentId");

		public long Id { get; set; } = -1;
		[ExchangeProperty ("Code", false, Warehouse.Data.DataField.LocationCode)] public string Code { get; set; } = string.Empty;
		[ExchangeProperty ("Name", true, Warehouse.Data.DataField.LocationName)] public string Name { get; set; } = string.Empty;
		public string Name2 { get; set; } = string.Empty;
		public PriceGroup PriceGroup { get; set; } = PriceGroup.RetailPrice;
		public long GroupId { get; set; } = 1;
		/// <summary>The location this one is a part of (a table of a hall); none for a location of its own.</summary>
		public long? ParentId { get; set; }
		/// <summary>Whether this is the main location, the one of <see cref="DefaultId"/>; making a location the main one gives it that id.</summary>
		public bool IsMainLocation
		{
			get { return Id == DefaultId; }
			set { if (value) Id = DefaultId; }
		}
		public bool Deleted { get; set; }
		/// <summary>Names the location to other databases, so that an import finds it again.</summary>
		public string Guid { get; set; } = System.Guid.NewGuid ().ToString ();

		public static CacheEntityCollection<Location> Cache { get; } = new CacheEntityCollection<Location> ();

		/// <summary>The groups as an import last left them.</summary>
		public static List<LocationsGroup> GroupsCache { get; set; }

		public Location CommitChanges ()
		{
			bool isNew = Id < 0;
			table.Save (this);
			Cache.Set (this);
			if (isNew)
				BusinessDomain.DataAccessProvider?.OnLocationAdded (Id);
			return this;
		}

		public static List<Location> GetAll ()
		{
			return table.GetAll ("Deleted = 0");
		}

		/// <summary>
		/// Checks the location before it is saved: a name, and one no other location has (a warning
		/// the callback may let pass); false when the callback stops the save.
		/// </summary>
		public bool Validate (ValidateCallback callback, StateHolder state)
		{
			if (Str.IsEmpty (Name))
				return callback (new ValidationErrorArgs (Translator.GetString ("Location name cannot be empty!"), ErrorSeverity.Error, 0, state));
			Location same = table.GetFirst ("Name = @name AND ID <> @id AND Deleted = 0", new DbParam ("name", Name), new DbParam ("id", Id));
			return same == null || callback (new ValidationErrorArgs (string.Format (Translator.GetString ("Location with the name \"{0}\" already exists!"), Name), ErrorSeverity.Warning, 0, state, same));
		}

		/// <summary>The location this one belongs to (GetMainLocationId), the one whose company issues its documents.</summary>
		public Location GetMainLocation ()
		{
			return Cache.GetById (GetMainLocationId (Id));
		}

		/// <summary>Whether the location is a part of another one (a room of a hotel's building).</summary>
		public bool IsSubLocation => ParentId > 0;

		/// <summary>How many locations (of the group, where one is given) are tied to any of the tags.</summary>
		public static int GetCount (long? groupId, long [] tagIds)
		{
			return GetAll (tagIds).Count (l => groupId == null || l.GroupId == groupId);
		}

		/// <summary>The locations tied to any of the tags.</summary>
		public static List<Location> GetAll (long [] tagIds)
		{
			return GetAll ().Where (l => tagIds.Any (tag => LocationsTag.ConnectionCache.CheckIfAssigned (l.Id, tag, TagConnectionType.Location))).ToList ();
		}

		/// <summary>The locations, each with the quantity of the item it holds (Quantity).</summary>
		public static IManageableListModel<Location> GetAllByItem (long itemId)
		{
			List<Location> locations = GetAll ();
			foreach (Location location in locations)
				location.Quantity = Item.GetAvailability (itemId, location.Id);
			return new BindingListModel<Location> (locations);
		}

		/// <summary>A quantity of an item that a list of locations was read with (GetAllByItem); not kept with the location.</summary>
		public double Quantity { get; set; }

		/// <summary>The locations a text box suggests as the user types.</summary>
		public static IManageableListModel<Location> GetForAutoComplete ()
		{
			return new BindingListModel<Location> (GetAll ());
		}

		/// <summary>The location documents of the location are numbered under; a location here belongs to no other, so it is itself.</summary>
		/// <summary>Whether open restaurant orders wait at the location (at any, when none is given), of the customer and the waiter where they are given.</summary>
		public static bool HasRestaurantOrders (long? locationId, long? partnerId = null, long? operatorId = null)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long> (
				@"SELECT COUNT(*) FROM operations WHERE OperType = @type AND (@location IS NULL OR ObjectID = @location)
  AND (@partner IS NULL OR PartnerID = @partner) AND (@user IS NULL OR UserID = @user)",
				new DbParam ("type", OperationType.RestaurantOrder), new DbParam ("location", locationId),
				new DbParam ("partner", partnerId), new DbParam ("user", operatorId)) > 0;
		}

		/// <summary>The locations where open restaurant orders wait, of the waiter where one is given.</summary>
		public static List<long> GetAllLocationsWithRestaurantOrders (long? operatorId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<long> (
				"SELECT DISTINCT ObjectID FROM operations WHERE OperType = @type AND (@user IS NULL OR UserID = @user)",
				new DbParam ("type", OperationType.RestaurantOrder), new DbParam ("user", operatorId));
		}

		/// <summary>The locations where order requests wait, each with the number of requests.</summary>
		public static List<ObjectsContainer<long, int>> GetAllLocationsWithRestaurantOrderRequests ()
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<long, int>> ("SELECT ObjectID, COUNT(*) FROM operations WHERE OperType = @type GROUP BY ObjectID",
				new DbParam ("type", OperationType.RestaurantOrderRequest));
		}

		public static long GetMainLocationId (long id)
		{
			return id;
		}

		/// <summary>The location the logged-in user is locked to; false when the user is locked to none.</summary>
		public static bool TryGetLocked (out Location location)
		{
			long id = BusinessDomain.LoggedUser?.LockedLocationId ?? -1;
			location = id > 0 ? Cache.GetById (id) : null;
			return location != null;
		}

		public static Location GetById (long id)
		{
			return table.GetById (id);
		}

		public static Location GetByCode (string code)
		{
			return table.GetFirst ("Code = @code AND Deleted = 0", new DbParam ("code", code));
		}

		/// <summary>The first location that is not deleted.</summary>
		public static long GetDefaultId ()
		{
			return table.GetFirst ("Deleted = 0")?.Id ?? DefaultId;
		}

		public static Location GetByGuid (string guid)
		{
			return table.GetFirst ("Guid = @guid", new DbParam ("guid", guid));
		}

		public override string ToString ()
		{
			return Name;
		}

		/// <summary>The currency the location's cash register keeps.</summary>
		public long CurrencyId { get; set; } = 1;

		/// <summary>
		/// The locations of the group <paramref name="id"/> (all groups with null), only those of
		/// <paramref name="ids"/> when given; the deleted ones too with <paramref name="includeDeleted"/>.
		/// </summary>
		public static IManageableListModel<Location> GetAll (long? id, long [] ids, bool includeDeleted = false)
		{
			IEnumerable<Location> all = includeDeleted ? table.GetAll () : GetAll ();
			if (id.HasValue)
				all = all.Where (location => location.GroupId == id.Value);
			if (ids != null)
				all = all.Where (location => ids.Contains (location.Id));
			return new BindingListModel<Location> (all);
		}

		public static Location GetByName (string name)
		{
			return table.GetFirst ("Name = @name AND Deleted = 0", new DbParam ("name", name));
		}
	}

	public static class LocationCache
	{
		/// <summary>The location of the code, cached once read; null when none has it.</summary>
		public static Location GetByCode (this CacheEntityCollection<Location> cache, string code)
		{
			Location location = Location.GetByCode (code);
			cache.Set (location);
			return location;
		}
	}
}
