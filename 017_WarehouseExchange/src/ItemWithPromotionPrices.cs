using Warehouse.Business.Entities;

namespace Warehouse.Exchange
{
	/// <summary>An item listed with the prices its promotions give at a location (those Item.GetPriceGroupPrice gives with the price rules applied).</summary>
	public class ItemWithPromotionPrices : Item
	{
	}
}
