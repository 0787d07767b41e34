using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	public partial class Item
	{
		/// <summary>
		/// The items of the group, or of all groups with null; with <paramref name="includeDeleted"/>
		/// the deleted ones too. Every list is read at once and no item is kept from any user, so
		/// <paramref name="autoStart"/> and <paramref name="getRestricted"/> change nothing here.
		/// </summary>
		public static List<Item> GetAll (long? groupId, bool onlyAvailable, bool autoStart, bool getRestricted, bool includeDeleted)
		{
			IEnumerable<Item> items = table.GetAll (includeDeleted ? null : "Deleted = 0");
			if (groupId.HasValue)
				items = items.Where (item => item.GroupId == groupId.Value);
			if (onlyAvailable) {
				var available = new HashSet<long> (BusinessDomain.DataAccessProvider.GetItemAvailability ().Where (a => a.Value2 > 0).Select (a => a.Value1));
				items = items.Where (item => available.Contains (item.Id));
			}
			return items.ToList ();
		}

		/// <summary>The name of the item's group.</summary>
		public string GroupName => ItemsGroup.Cache.GetById (GroupId)?.Name;

		/// <summary>The items, each with the quantity the location holds of it in Quantity.</summary>
		public static List<Item> GetAllByLocation (long locationId)
		{
			Dictionary<long, double> quantities = BusinessDomain.DataAccessProvider.ExecuteList<ObjectsContainer<long, double>> (
				"SELECT GoodID, SUM(Qtty * Sign) FROM operations WHERE ObjectID = @location AND Sign <> 0 GROUP BY GoodID",
				new DbParam ("location", locationId)).ToDictionary (q => q.Value1, q => q.Value2);
			List<Item> items = GetAll ();
			foreach (Item item in items)
				item.Quantity = quantities.TryGetValue (item.Id, out double quantity) ? quantity : 0;
			return items;
		}
	}
}
