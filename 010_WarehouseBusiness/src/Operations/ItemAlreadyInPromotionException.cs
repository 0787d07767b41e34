namespace Warehouse.Business.Operations
{
	/// <summary>A promotion is saved with an item that another promotion at its location already prices while it runs.</summary>
	public class ItemAlreadyInPromotionException : Exception
	{
		public long ItemId { get; }
		public long PromotionId { get; }

		public ItemAlreadyInPromotionException (long itemId, long promotionId) : base ("The item is already in another promotion.")
		{
			ItemId = itemId;
			PromotionId = promotionId;
		}
	}
}
