namespace Warehouse.Business.Operations
{
	/// <summary>
	/// A promotion that lowers an item's price. No price rules are held here, so a price asked for
	/// with them applied finds none (Item.GetPriceGroupPrice leaves it null).
	/// </summary>
	public class PromotionDescription
	{
	}
}
