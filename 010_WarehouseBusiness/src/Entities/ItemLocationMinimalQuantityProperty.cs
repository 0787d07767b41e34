namespace Warehouse.Business.Entities
{
	/// <summary>The minimal quantity of an item at one location.</summary>
	public class ItemLocationMinimalQuantityProperty : ItemLocationProperty<ItemLocationMinimalQuantityProperty>
	{
		public static readonly Guid StaticTypeId = new Guid ("{9B3E5C21-7D4A-4F60-8E12-3C5A7B9D1E02}");

		public ItemLocationMinimalQuantityProperty ()
		{
			TypeId = StaticTypeId;
		}
	}
}
