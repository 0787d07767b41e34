/*
 * Implements the return as an add-in business operation that carries payments. Commit builds the
 * added and deleted payment arrays, and Save writes the return, its details and the payments
 * inside one database transaction. Details are written with the item purchase price field, and the
 * items cache is invalidated after the write. When payments are committed, UpdateCashBook turns
 * new cash payments into incoming ReturnIncome entries. ReturnDetail has sign 1 and reapplies its
 * discount on price changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.AdvancedOperations.Operations
{
	[Extension("/Warehouse/Business/Operations")]
	public class Return : Operation<ReturnDetail>, IAdditionalOperation
	{
		#region Constructors
		
		public Return ()
			: base() {
			this.operationType = OperationType.Return;
		}
		#endregion
		
		#region Save

		/// <summary>
		/// This calls the base with false; DebitNote does the same.
		/// </summary>
		public override void CommitPayments () {
			base.CommitPayments(false);
		}

		public override void Commit () {
			Payment[] addedPayments, deletedPayments;
			
			// The out arrays are filled here and then passed on to Save.
			this.CreatePayments (out deletedPayments, out addedPayments);
			this.Save (deletedPayments, addedPayments);
		}


		private void Save (Payment[] addedPayments, Payment[] deletedPayments) 
		{
			bool keepOldDetails = true;
			var transaction = new DbTransaction (BusinessDomain.DataAccessProvider);
			
			try { 
				// The snapshot is taken before the id or the payments are changed.
				transaction.SnapshotObject (this, false);
			
				// Save main operation
			var state = this.State;
			// For these states a new id is issued, and every added and deleted payment is
			// snapshotted and moved to it.
			if (state == OperationState.Pending || state == OperationState.Edit || state == OperationState.New) {
					this.id = this.CreateNewId ();
					
					foreach (Payment pay in addedPayments) {
						transaction.SnapshotObject (pay, false);
						pay.OperationId = this.id;
					}
					foreach (Payment pay in deletedPayments) {
						transaction.SnapshotObject (pay, false);
						pay.OperationId = this.id;
					}																							
					keepOldDetails = false;
				}
			
				// Save the details
				Configuration.DataProviderExtender.AddUpdateReturn (
					this, this.details.ToArray(), BusinessDomain.AppConfiguration.AllowNegativeAvailability,
				                                  DataField.ItemPurchasePrice
				);
                // The items cache is invalidated after the write and before the payment commit.
                InvalidateItemsCache ();
				
				// Save payments
				base.CommitPayments (addedPayments, deletedPayments, keepOldDetails, true);
			
				// Only an operation that kept its id prunes details that have become empty.
				if (keepOldDetails) {
					base.RemoveAllEmptyDetails ();
				}
				
				transaction.Complete ();
			} finally {                    
				transaction.Dispose ();                
			}
		}

		protected override void UpdateCashBook (IEnumerable<Payment> paidPayments) {
			// Only payments with a negative Id and a Cash base type are recorded, each as an
			// incoming ReturnIncome entry at this return's location.
			var addedPayments = paidPayments.Where (pay => pay.Id < 0 && pay.Type.BaseType == BasePaymentType.Cash).Select (pay => {
				var cashBookEntry = new CashBookEntry(pay);
				cashBookEntry.PaymentDirection = TurnoverDirection.In;
				cashBookEntry.LocationId = this.LocationId;
				cashBookEntry.TurnoverType = TurnoverType.ReturnIncome;
				cashBookEntry.DescriptionTemplate = Translator.GetString ("Return payment for document {0}");
				return cashBookEntry;
			}).ToArray ();
			
			// No document number is passed, unlike the debit note's cash book update.
			base.UpdateCashBook (addedPayments);
		}
		#endregion
		
		protected override string LogVoidOperation () {
			return Translator.GetString(/*~*/"Return {0} voided");
		}

		protected override string LogEditOperation () {
			return Translator.GetString(/*~*/"Return {0} modified");
		}

		public override void LoadDetails () {
			base.LoadDetails (false);
		}
		
		#region Static getters
		
		/// <summary>
		/// Convenience overload that starts from an empty query, which the other overload then
		/// filters by partner and location.
		/// </summary>
		public static LazyListModel<Return> GetAll() {
			return GetAll(new DataQuery());
		}
		
		public static LazyListModel<Return> GetAll(DataQuery dataQuery) {
			Operation.AddPartnerLocationFilters (ref dataQuery, true, true);
			return Configuration.DataProviderExtender.GetAllReturns<Return> (dataQuery);
		}

		public static Return GetById(long returnId) {
			var returnOp = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<Return> (OperationType.Return, returnId);
			if (returnOp != null) {
				returnOp.LoadDetails ();
				returnOp.IsDirty = false;
			}
			return returnOp;
		}

		public static Return GetPending(long pId, long lId) {
			// Returns null when there is no pending return; details are loaded only for a found
			// one.
			Return returnOp = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<Return> (OperationType.Return, pId, lId);
			if (returnOp != null) {
				returnOp.LoadDetails ();
				returnOp.IsDirty = false;
			}
			return returnOp;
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

	#region ReturnDetail

	/// <summary>
	/// Detail line for returns; sign 1 is set for every new instance.
	/// </summary>
	public class ReturnDetail : PriceOutOperationDetail
	{
		#region Constructors
		
		public ReturnDetail() {
			this.sign = 1;
		}
		#endregion

		public override void DiscountEvaluate (double discountPercent) {
			this.CalculateDiscount (discountPercent);
		}
		
		public override void DiscountValueEvaluate (double value) {
			this.CalculateValueDiscount (value);
		}
		
		public override void OriginalPriceOutEvaluate (double value) {
			this.OriginalPriceOut = value;
			// Setting a new original price reapplies the stored discount percentage.
			this.DiscountEvaluate (this.discount);
		}
	}
	#endregion
}
