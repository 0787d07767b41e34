namespace Warehouse.Business.Entities
{
	/// <summary>The type of an item's price at one location, which a global price change scales with the other prices.</summary>
	public static class ItemLocationPriceProperty
	{
		public const long StaticTypeId = 1;
	}
}
