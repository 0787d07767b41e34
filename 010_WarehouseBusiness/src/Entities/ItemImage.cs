using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A picture of an item: its full image or its thumbnail, at a position among the item's pictures.
	/// </summary>
	public partial class ItemImage : IIdentifiableEntity
	{
		private static readonly EntityTable<ItemImage> table = new EntityTable<ItemImage> ("goodsimages",
			"GoodsID=ItemId", "Position", "IsThumbnail", "Image=Data");

		public long Id { get; set; } = -1;
		public long ItemId { get; set; }
		public int Position { get; set; }
		public bool IsThumbnail { get; set; }
		public byte [] Data { get; set; }

		public static ItemImageCache Cache { get; } = new ItemImageCache ();

		/// <summary>The item's picture at the position: the full image with <paramref name="detail"/>, else the thumbnail.</summary>
		public static ItemImage Get (long itemId, int position, bool detail)
		{
			return table.GetFirst ("GoodsID = @item AND Position = @position AND IsThumbnail = @thumbnail",
				new DbParam ("item", itemId), new DbParam ("position", position), new DbParam ("thumbnail", detail ? 0 : 1));
		}

		/// <summary>The picture format of Data ("png", "jpeg" ...), as Gdk names it.</summary>
		public string Format { get; set; }
	}

	public class ItemImageCache
	{
		private readonly System.Collections.Concurrent.ConcurrentDictionary<long, ItemImage> images = new System.Collections.Concurrent.ConcurrentDictionary<long, ItemImage> ();

		/// <summary>The item's first picture, full size, read once; null when it has none.</summary>
		public ItemImage Get (long itemId)
		{
			return images.GetOrAdd (itemId, id => ItemImage.Get (id, 0, true));
		}

		/// <summary>Reads ahead the first picture of each item named (item, picture index, full size); the cache keeps the full-size first one.</summary>
		public void EnsureByIds (Warehouse.Data.ObjectsContainer<long, int, bool> [] keys)
		{
			foreach (long itemId in keys.Select (k => k.Value1).Distinct ())
				Get (itemId);
		}

		/// <summary>Forgets what was read (the table was changed elsewhere, by a sync).</summary>
		public void ClearRequest (bool clear)
		{
			if (clear)
				images.Clear ();
		}
	}
}
