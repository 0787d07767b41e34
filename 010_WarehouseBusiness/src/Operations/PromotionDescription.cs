namespace Warehouse.Business.Operations
{
	/// <summary>
	/// Tells that a price asked for with the price rules applied is a promotion's
	/// (Item.GetPriceGroupPrice); it stays null when none runs.
	/// </summary>
	public class PromotionDescription
	{
	}
}
