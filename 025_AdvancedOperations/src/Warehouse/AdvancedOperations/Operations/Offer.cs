/*
 * Implements the offer as an add-in business operation with no payments or cash book records.
 * Commit writes the offer and its details through the data provider extender inside one
 * transaction. The getters load an offer by id, or the pending one for a partner and location, and
 * mark it clean after loading its details. OfferDetail keeps sign 0 and lot 1 and recomputes its
 * discount whenever its price changes.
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
	public class Offer : Operation<OfferDetail>, IAdditionalOperation
	{
		#region Constructors

		public Offer () {
			this.operationType = OperationType.Offer;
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
				// Pending, Edit and New states all get a new id, so only other states keep and
				// prune their existing details.
				if (state == OperationState.Pending || state == OperationState.Edit || state == OperationState.New) {
					this.id = this.CreateNewId ();
					keepOldDetails = false;
				}
				
				// Save the details
				this.LotsEvaluate (base.Details);
				Configuration.DataProviderExtender.AddUpdateOffer (this, this.details.ToArray ());
				this.LogChanges(false);

				// This runs only when the id was kept, removing details left empty by editing.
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
			return Translator.GetString(/*~*/"Offer {0} voided");
		}

		protected override string LogEditOperation () {
			return Translator.GetString(/*~*/"Offer {0} modified");
		}

		public override void LoadDetails () {
			base.LoadDetails (false);
		}
		
		#region Static getters
		
		public static LazyListModel<Offer> GetAll(DataQuery dataQuery) {
			Operation.AddPartnerLocationFilters (ref dataQuery, true, true);
			return Configuration.DataProviderExtender.GetAllOffers<Offer> (dataQuery);
		}

		public static Offer GetById(long orderId) {
			var offer = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<Offer> (OperationType.Offer, orderId);
			if (offer != null) {
				offer.LoadDetails ();
				offer.IsDirty = false;
			}
			return offer;
		}

		public static Offer GetPending(long pId, long lId) {
			var offer = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<Offer> (OperationType.Offer, pId, lId);
			if (offer != null) {
				// After LoadDetails, the pending offer is returned as unchanged.
				offer.LoadDetails ();
				offer.IsDirty = false;
			}
			return offer;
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

	#region OfferDetail

	/// <summary>
	/// Detail line for offers; priced by sale price with discount.
	/// </summary>
	public class OfferDetail : PriceOutOperationDetail
	{
		public OfferDetail () {
			// Sign 0 with lot 1, set for every new offer detail.
			this.sign = 0;
			this.lotId = 1;
		}

		public override void DiscountEvaluate (double discountPercent) {
			this.CalculateDiscount (discountPercent);
		}
		
		public override void DiscountValueEvaluate (double value) {
			this.CalculateValueDiscount (value);
		}
		
		public override void OriginalPriceOutEvaluate (double value) {
			this.OriginalPriceOut = value;
			// The stored discount percentage is reapplied to the new original price.
			this.DiscountEvaluate (this.discount);
		}
	}
	#endregion
}
