/*
 * Implements the purchase order as an add-in business operation with no payments. Commit writes
 * the order and its details inside one database transaction. It gives a new id to pending, edited
 * or new orders, and for other states it keeps the id and prunes empty details. The static getters
 * load an order by id or the pending one for a partner and location, then clear IsDirty.
 * PurchaseOrderDetail computes purchase prices from the original price and the discount, then
 * recomputes VAT and total.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.AdvancedOperations.Operations
{
	[Extension("/Warehouse/Business/Operations")]
	public class PurchaseOrder : Operation<PurchaseOrderDetail>, IAdditionalOperation
	{
		#region Constructors

		public PurchaseOrder () {
			this.operationType = OperationType.PurchaseOrder;
		}
		#endregion
		
		#region Save

		public override void Commit () {
			var transaction = new DbTransaction (BusinessDomain.DataAccessProvider);
			
			try {
				transaction.SnapshotObject (this, false);

				bool keepOldDetails = true;

				// Save main operation
				var state = this.State;
				// These three states receive a new id, which also switches off the pruning of old
				// details below.
				if (state == OperationState.Pending || state == OperationState.Edit || state == OperationState.New) {
					this.id = this.CreateNewId ();
					keepOldDetails = false;
				}
				
				// Save the details
				Configuration.DataProviderExtender.AddUpdatePurchaseOrder (this, this.details.ToArray ());
				this.LogChanges(false);

				if (keepOldDetails) {
					base.RemoveAllEmptyDetails ();
				}
				
				transaction.Complete ();
			} finally {                    
				transaction.Dispose ();                
			}
		}
		#endregion
		
		protected override string LogVoidOperation () {
			return Translator.GetString(/*~*/"Purchase order {0} voided");
		}

		protected override string LogEditOperation () {
			return Translator.GetString(/*~*/"PurchaseOrder {0} modified");
		}
		
		#region Static getters
		
		public static LazyListModel<PurchaseOrder> GetAll(DataQuery dataQuery) {
			Operation.AddPartnerLocationFilters (ref dataQuery, true, true);
			return Configuration.DataProviderExtender.GetAllPurchaseOrders<PurchaseOrder> (dataQuery);
		}

		public static PurchaseOrder GetById(long orderId) {
			var purchaseOrder = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<PurchaseOrder> (OperationType.PurchaseOrder, orderId);
			if (purchaseOrder != null) {
				purchaseOrder.LoadDetails ();
				// Cleared after LoadDetails, so a freshly read order does not count as modified.
				purchaseOrder.IsDirty = false;
			}
			return purchaseOrder;
		}

		public static PurchaseOrder GetPending(long pId, long lId) {
			var purchaseOrder = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<PurchaseOrder> (OperationType.PurchaseOrder, pId, lId);
			if (purchaseOrder != null) {
				purchaseOrder.LoadDetails ();
				purchaseOrder.IsDirty = false;
			}
			return purchaseOrder;
		}
		#endregion

		#region IAdditionalOperation members

		public OperationType Type {
			get { return this.OperationType; }
		}

		public Operation GetByOperationId (long operationId) {
			return GetById (operationId);
		}

		public Operation GetPendingOperation (long pId, long lId) {
			return GetPending (pId, lId);
		}

		#endregion
	}

	/// <summary>
	/// Detail line priced by purchase price; it starts with sign 0 and lot 1.
	/// </summary>
	public class PurchaseOrderDetail : PriceInOperationDetail
	{
		#region Constructors
		
		public PurchaseOrderDetail () {
			this.sign = 0;
			this.lotId = 1;
		}
		#endregion

		#region Methods
		
		public override void DiscountEvaluate (double discountPercent) {
			this.CalculateDiscount (discountPercent);
		}
		
		public override void DiscountValueEvaluate (double value) {
			this.CalculateValueDiscount(value);
		}
		
		public override void OriginalPriceInEvaluate (double value, Operation operation = null) {
			// The previous price is kept so OnAfterPriceInEvaluate gets both the old and the new
			// value.
			double oldPriceIn = this.OriginalPriceIn;
			this.OriginalPriceIn = value;			
			// Reapplying the stored discount runs DiscountEvaluate, which goes through
			// CalculateDiscount.
			this.DiscountEvaluate(this.discount);
			this.OnAfterPriceInEvaluate(operation, oldPriceIn);
		}
		
		/// <summary>
		/// The order matters: the VAT rate comes first, then the discounted price, then VAT, then
		/// the total, so each step uses updated inputs.
		/// </summary>
		public override void PriceInEvaluate () {
			this.VatRateEvaluate ();
			// For example, an original price of 50 with a discount of 10 gives 50 * 90 / 100 = 45.
			this.PriceIn = this.OriginalPriceIn * (100-this.discount)/100;
			this.VATEvaluate ();			
			this.TotalEvaluate ();
		}
		#endregion
	}
}
