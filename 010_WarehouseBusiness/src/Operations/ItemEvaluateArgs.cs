using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
	/// <summary>What a line is given when it takes an item (OperationDetail.ItemEvaluate): the item and where and for whom it is priced.</summary>
	public class ItemEvaluateArgs
	{
		public Item Item { get; set; }
		public PriceGroup PriceGroup { get; set; } = PriceGroup.RetailPrice;
		public long LocationId { get; set; }
		public long PartnerId { get; set; }
		/// <summary>The operation the line is in, or null.</summary>
		public Operation Operation { get; set; }
		/// <summary>Whether the line takes the item's prices even when it holds that item already.</summary>
		public bool UpdatePrice { get; set; }
		public bool CanEvaluateQuantity { get; set; }
		/// <summary>The quantity the evaluation read (a weighed item's code), where it could evaluate one; else null.</summary>
		public double? EvaluatedQuantity { get; set; }
		/// <summary>Whether a purchase price that changes is checked against the item's (CheckForPurchasePriceChange).</summary>
		public bool CheckForPriceInChange { get; set; } = true;
	}
}
