using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>How a tag is tied to what it marks; every kind is kept as one tie of a location to a tag.</summary>
	public enum TagConnectionType
	{
		Default,
		Location,
		Attached,
		Assigned,
		LocationsAssigned = Assigned
	}

	/// <summary>
	/// A tag that locations are marked with, such as the location types (rooms, apartments) that
	/// bookings are made for.
	/// </summary>
	public class LocationsTag : GroupBase, ICacheableEntity<LocationsTag>
	{
		private static readonly EntityTable<LocationsTag> table = new EntityTable<LocationsTag> ("locationstags", "Name", "Code");

		public static CacheEntityCollection<LocationsTag> Cache { get; } = new CacheEntityCollection<LocationsTag> ();

		public static LocationsTagConnections ConnectionCache { get; } = new LocationsTagConnections ();

		public string Code { get; set; } = string.Empty;

		/// <summary>The kind of the tag; tags are not kept by kind, so it is not stored.</summary>
		public GroupType Type { get; set; }

		/// <summary>A tag made only to be shown, such as the "all types" entry of the booking sheet's list; not stored.</summary>
		public bool IsSpecial { get; set; }

		public static LocationsTag GetById (long id)
		{
			return table.GetById (id);
		}

		public static LocationsTag GetByName (string name)
		{
			return table.GetFirst ("Name = @name", new DbParam ("name", name));
		}

		/// <summary>Every tag; tags are not kept by kind, so <paramref name="type"/> selects none out.</summary>
		public static LocationsTag [] GetAll (GroupType type)
		{
			return table.GetAll ().ToArray ();
		}

		public void CommitChanges ()
		{
			table.Save (this);
			Cache.Set (this);
		}

		/// <summary>A tag has no relations of its own to commit beside it.</summary>
		public void CommitChanges (bool commitRelations)
		{
			CommitChanges ();
		}

		public static void AttachToLocation (long locationId, long tagId, TagConnectionType type)
		{
			if (!ConnectionCache.CheckIfAssigned (locationId, tagId, type))
				BusinessDomain.DataAccessProvider.ExecuteNonQuery ("INSERT INTO locationstags_locations (LocationID, TagID) VALUES (@location, @tag)",
					new DbParam ("location", locationId), new DbParam ("tag", tagId));
		}
	}

	/// <summary>The ties of locations to their tags.</summary>
	public class LocationsTagConnections
	{
		/// <summary>The ties are read from the database each time: there is nothing kept to forget.</summary>
		public void ClearRequest (bool clear)
		{
		}

		public bool CheckIfAssigned (long locationId, long tagId, TagConnectionType type)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM locationstags_locations WHERE LocationID = @location AND TagID = @tag",
				new DbParam ("location", locationId), new DbParam ("tag", tagId)) > 0;
		}
	}
}
