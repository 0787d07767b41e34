namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A picture of an item: its full image or its thumbnail, at a position among the item's pictures.
	/// </summary>
	public partial class ItemImage : EntityImage<ItemImage>
	{
		protected override string TableName => "goodsimages";
		protected override string EntityColumn => "GoodsID";

		public long ItemId
		{
			get { return EntityId; }
			set { EntityId = value; }
		}
	}
}
