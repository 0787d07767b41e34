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

		/// <summary>The item's picture at the position: the full image with <paramref name="detail"/>, else the thumbnail.</summary>
		public static ItemImage Get (long itemId, int position, bool detail)
		{
			return table.GetFirst ("GoodsID = @item AND Position = @position AND IsThumbnail = @thumbnail",
				new DbParam ("item", itemId), new DbParam ("position", position), new DbParam ("thumbnail", detail ? 0 : 1));
		}

		/// <summary>The picture format of Data ("png", "jpeg" ...), as Gdk names it.</summary>
		public string Format { get; set; }
	}
}
