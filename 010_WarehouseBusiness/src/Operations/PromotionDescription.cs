using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	/// <summary>
	/// Tells that a price asked for with the price rules applied is a promotion's
	/// (Item.GetPriceGroupPrice); it stays null when none runs.
	/// </summary>
	public class PromotionDescription
	{
		public static PromotionDescriptionCache Cache { get; } = new PromotionDescriptionCache ();

		/// <summary>The keys of a line's own promotion dates among its properties, as a promotion keeps its own.</summary>
		public const string PROMOTION_START_PROP = "PromotionStart";
		public const string PROMOTION_END_PROP = "PromotionEnd";

		/// <summary>When the promotion starts and ends; the earliest and latest dates when it is open at that side.</summary>
		public DateTime Start { get; set; }
		public DateTime End { get; set; }

		/// <summary>The price group of the promotion's location, whose sales take the promotion's price.</summary>
		public PriceGroup PriceGroup { get; set; }
		/// <summary>The price the promotion sells the item at.</summary>
		public double PromoPrice { get; set; }
		public long ItemId { get; set; }
		/// <summary>Where the promotion stands against today.</summary>
		public PromotionStatus PromotionStatus { get; set; }

		/// <summary>
		/// A description of each item line of the promotions whose period meets the days from
		/// <paramref name="start"/> to <paramref name="end"/>. This version's promotions have no
		/// partner, so <paramref name="partnerId"/> picks none out.
		/// </summary>
		public static PromotionDescription [] GetAllActive (long? partnerId, DateTime start, DateTime end)
		{
			DateTime today = BusinessDomain.Today;
			return BusinessDomain.DataAccessProvider.ExecuteList<long> ("SELECT DISTINCT Acct FROM operations WHERE OperType = @type AND Acct > 0",
				new DbParam ("type", OperationType.Promotion))
				.Select (Promotion.GetById)
				.Where (p => p != null && (p.Start ?? DateTime.MinValue) <= end && start <= (p.End ?? DateTime.MaxValue))
				.SelectMany (p => p.Details.Select (d => new PromotionDescription {
					ItemId = d.ItemId,
					Start = p.Start ?? DateTime.MinValue,
					End = p.End ?? DateTime.MaxValue,
					PriceGroup = p.PriceGroup,
					PromoPrice = d.PriceOut,
					PromotionStatus = p.Start > today ? PromotionStatus.NotStarted : p.End < today ? PromotionStatus.Ended : PromotionStatus.Running
				})).ToArray ();
		}
	}

	public class PromotionDescriptionCache
	{
		/// <summary>The promotions are read from the database each time: there is nothing kept to forget.</summary>
		public void ClearRequest (bool clear)
		{
		}

		/// <summary>Nothing is kept, so there is nothing to read ahead.</summary>
		public void EnsureCompleteLoad ()
		{
		}

		/// <summary>A description of each promotion that runs today at a location with a line of the item.</summary>
		public PromotionDescription [] GetAllActiveByItemId (long itemId)
		{
			return Entities.Location.GetAll ().Select (location => new { location, promotion = Promotion.GetActive (itemId, location.Id, BusinessDomain.Today) })
				.Where (p => p.promotion != null).Select (p => new PromotionDescription {
					PriceGroup = p.location.PriceGroup,
					Start = p.promotion.Start ?? DateTime.MinValue,
					End = p.promotion.End ?? DateTime.MaxValue,
					PromoPrice = p.promotion.Details.First (d => d.ItemId == itemId).PriceOut
				}).ToArray ();
		}
	}
}
