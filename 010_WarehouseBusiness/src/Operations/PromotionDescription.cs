namespace Warehouse.Business.Operations
{
	/// <summary>
	/// Tells that a price asked for with the price rules applied is a promotion's
	/// (Item.GetPriceGroupPrice); it stays null when none runs.
	/// </summary>
	public class PromotionDescription
	{
		public static PromotionDescriptionCache Cache { get; } = new PromotionDescriptionCache ();
	}

	public class PromotionDescriptionCache
	{
		/// <summary>A description of each promotion that runs today at a location with a line of the item.</summary>
		public PromotionDescription [] GetAllActiveByItemId (long itemId)
		{
			return Entities.Location.GetAll ().Select (location => Promotion.GetActive (itemId, location.Id, BusinessDomain.Today))
				.Where (promotion => promotion != null).Select (promotion => new PromotionDescription ()).ToArray ();
		}
	}
}
