using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A tag that items are marked with, such as the accounting tags that the accounting export
	/// reads the purchase and sale accounts from.
	/// </summary>
	public class ItemsTag : GroupBase, ICacheableEntity<ItemsTag>
	{
		private static readonly EntityTable<ItemsTag> table = new EntityTable<ItemsTag> ("itemstags", "Name", "ParentID=ParentId", "Type", "MinSelected", "MaxSelected");

		public static CacheEntityCollection<ItemsTag> Cache { get; } = new CacheEntityCollection<ItemsTag> ();

		/// <summary>The ties of items to their tags (read each time).</summary>
		public static ItemsTagConnections ConnectionCache { get; } = new ItemsTagConnections ();

		/// <summary>The tag this one is under; 0 for a tag at the top.</summary>
		public long ParentId { get; set; }
		/// <summary>What the tag is for: Modifiers for the modifier classes of the touch screen's order lines.</summary>
		public GroupType Type { get; set; }
		/// <summary>How many of the tag's items a line must and may take (its modifiers or combo parts); none when not set.</summary>
		public double? MinSelected { get; set; }
		public double? MaxSelected { get; set; }

		/// <summary>The tags directly under this one, read anew each time.</summary>
		public List<ItemsTag> Children => table.GetAll ("ParentID = @parent", new DbParam ("parent", Id));

		public static ItemsTag GetById (long id)
		{
			return table.GetById (id);
		}

		/// <summary>The names of the tag and of the tags it is under, from the top one, joined by '/'.</summary>
		public static string GetPath (long id)
		{
			ItemsTag tag = GetById (id);
			return tag == null ? string.Empty : tag.ParentId > 0 ? GetPath (tag.ParentId) + "/" + tag.Name : tag.Name;
		}

		/// <summary>The tags the item is marked with (itemstags_items).</summary>
		public static ItemsTag [] GetAllForItem (long itemId)
		{
			return table.GetAll ("ID IN (SELECT TagID FROM itemstags_items WHERE ItemID = @item)", new DbParam ("item", itemId)).ToArray ();
		}

		/// <summary>
		/// Every tag, in the order they were stored, and none while no database is connected; tags
		/// are not kept by kind, so <paramref name="type"/> selects none out.
		/// </summary>
		public static List<ItemsTag> GetAllFlat (GroupType type)
		{
			return BusinessDomain.IsDatabaseConnected ? table.GetAll () : new List<ItemsTag> ();
		}
	}

	/// <summary>The ties of items to their tags; they are read from the database each time, so there is nothing kept to forget.</summary>
	public class ItemsTagConnections
	{
		public void ClearRequest (bool clear)
		{
		}

		/// <summary>Whether the item is marked with the tag.</summary>
		public bool CheckIfAssigned (long itemId, long tagId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM itemstags_items WHERE ItemID = @item AND TagID = @tag",
				new DbParam ("item", itemId), new DbParam ("tag", tagId)) > 0;
		}

	}
}
