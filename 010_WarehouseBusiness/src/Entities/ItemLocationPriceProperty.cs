namespace Warehouse.Business.Entities
{
	/// <summary>The price of an item at one location, which a global price change scales with the other prices.</summary>
	public class ItemLocationPriceProperty : ItemLocationProperty<ItemLocationPriceProperty>
	{
		public static readonly Guid StaticTypeId = new Guid ("{9B3E5C21-7D4A-4F60-8E12-3C5A7B9D1E01}");

		public ItemLocationPriceProperty ()
		{
			TypeId = StaticTypeId;
		}
	}
}
