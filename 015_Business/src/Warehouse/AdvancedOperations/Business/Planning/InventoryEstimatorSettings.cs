/*
 * Holds the inputs of InventoryEstimator: which locations and items to cover, how much sales
 * history to use, the day counts that set the forecast horizon, and whether pending purchase
 * orders count as stock.
 */
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Planning
{
	public class InventoryEstimatorSettings
	{
		/// <summary>
		/// A single entry also becomes the purchase order's location; otherwise the default
		/// location is used.
		/// </summary>
		private long[] locationsIds;
		private long[] itemTags;
		private long[] itemGroups;
		private long[] itemIds;

		private long? purchasePartnerId;

		private bool skipPromotionDaysFromEstimation;

		/// <summary>
		/// Length in days of the sales history averaged per weekday.
		/// </summary>
		private int pastDaysToAnalyze;
		private int expectedDaysToDelivery;
		/// <summary>
		/// Added to expectedDaysToDelivery; the estimator forecasts today plus that many following
		/// days.
		/// </summary>
		private int expectedDaysToNextPurchaseOrder;

		/// <summary>
		/// Pending orders are loaded only when this is true and selectedPurchaseOrderStatuses is
		/// non-empty; their quantities are added on the first forecast day.
		/// </summary>
		private bool treatPurchaseOrdersAsPurchased;
		private OperationStatus[] selectedPurchaseOrderStatuses;

		public InventoryEstimatorSettings() { }

		public long[] LocationIds { get => locationsIds; set => locationsIds = value; }
		public long[] ItemTagIds { get => itemTags; set => itemTags = value; }
		public long[] ItemGroupIds { get => itemGroups; set => itemGroups = value; }
		public long[] ItemIds { get => itemIds; set => itemIds = value; }

		public long? PurchasePartnerId { get => purchasePartnerId; set => purchasePartnerId = value; }

		public bool SkipPromotionDaysFromEstimate { get => skipPromotionDaysFromEstimation; set => skipPromotionDaysFromEstimation = value; }

		public int PastDaysToAnalyze { get => pastDaysToAnalyze; set => pastDaysToAnalyze = value; }

		public int ExpectedDaysToDelivery { get => expectedDaysToDelivery; set => expectedDaysToDelivery = value; }
		public int ExpectedDaysToNextPurchaseOrder { get => expectedDaysToNextPurchaseOrder; set => expectedDaysToNextPurchaseOrder = value; }

		public bool TreatPurchaseOrdersAsPurchased { get => treatPurchaseOrdersAsPurchased; set => treatPurchaseOrdersAsPurchased = value; }
		public OperationStatus[] SelectedPurchaseOrderStatuses { get => selectedPurchaseOrderStatuses; set => selectedPurchaseOrderStatuses = value; }
	}
}
