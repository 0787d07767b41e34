using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// Tells that a price asked for with the price rules applied is a promotion's
	/// (Item.GetPriceGroupPrice); it stays null when none runs.
	/// </summary>
	public class PromotionDescription
	{
		public static PromotionDescriptionCache Cache { get; } = new PromotionDescriptionCache ();

		/// <summary>The price group of the promotion's location, whose sales take the promotion's price.</summary>
		public PriceGroup PriceGroup { get; set; }
		/// <summary>The price the promotion sells the item at.</summary>
		public double PromoPrice { get; set; }
	}

	public class PromotionDescriptionCache
	{
		/// <summary>The promotions are read from the database each time: there is nothing kept to forget.</summary>
		public void ClearRequest (bool clear)
		{
		}

		/// <summary>A description of each promotion that runs today at a location with a line of the item.</summary>
		public PromotionDescription [] GetAllActiveByItemId (long itemId)
		{
			return Entities.Location.GetAll ().Select (location => new { location, promotion = Promotion.GetActive (itemId, location.Id, BusinessDomain.Today) })
				.Where (p => p.promotion != null).Select (p => new PromotionDescription {
					PriceGroup = p.location.PriceGroup,
					PromoPrice = p.promotion.Details.First (d => d.ItemId == itemId).PriceOut
				}).ToArray ();
		}
	}
}
