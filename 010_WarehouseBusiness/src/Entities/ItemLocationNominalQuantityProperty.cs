namespace Warehouse.Business.Entities
{
	/// <summary>The nominal quantity of an item at one location.</summary>
	public class ItemLocationNominalQuantityProperty : ItemLocationProperty<ItemLocationNominalQuantityProperty>
	{
		public static readonly Guid StaticTypeId = new Guid ("{9B3E5C21-7D4A-4F60-8E12-3C5A7B9D1E03}");

		public ItemLocationNominalQuantityProperty ()
		{
			TypeId = StaticTypeId;
		}
	}
}
