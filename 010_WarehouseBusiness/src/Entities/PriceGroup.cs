namespace Warehouse.Business.Entities
{
	/// <summary>
	/// Which of an item's prices a partner or a location sells at; stored as its number.
	/// </summary>
	public enum PriceGroup
	{
		RetailPrice,
		WholesalePrice,
		PriceGroup1,
		PriceGroup2,
		PriceGroup3,
		PriceGroup4,
		PriceGroup5,
		PriceGroup6,
		PriceGroup7,
		PriceGroup8,
		/// <summary>The price group of the location the price is asked for.</summary>
		Location,
		/// <summary>The first price group under the name the item's partners page gives it.</summary>
		Group1 = PriceGroup1,
		/// <summary>The location's price group under the name the price change page gives it.</summary>
		PersonalPrice = Location,
		/// <summary>Where a line goes back from what price rules did: the price it had before them.</summary>
		Quantities
	}
}
