/*
 * Implements the write-off as an add-in business operation with no payments. Commit writes the
 * write-off and its details in one transaction, issuing a new id for pending, edited or new
 * states. Unlike the other operations, it writes no change log. GetAll passes the query through
 * without adding partner or location filters. WriteOffDetail has sign -1, uses saved lots, and
 * shows the purchase price unless the detail or the logged-in user hides it.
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
	public class WriteOff : Operation<WriteOffDetail>, IAdditionalOperation
	{
		#region Constructors
		
		public WriteOff () {
			this.OperationType = OperationType.WriteOff;
		}
		#endregion
		
		#region IAdditionalOperation members

		public OperationType Type {
			get { return this.OperationType; }
		}
		#endregion
		
		#region Static getters
		
		public static IManageableListModel<WriteOff> GetAll(DataQuery dataQuery) {
			// The query goes to the provider unchanged, with no partner or location filter added.
			return Configuration.DataProviderExtender.GetAllWriteOffs<WriteOff> (dataQuery);
		}

		public static WriteOff GetById(long operationId) {
			var writeOff = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<WriteOff> (OperationType.WriteOff, operationId);
			if (writeOff != null) {
				writeOff.LoadDetails ();
				writeOff.IsDirty = false;
			}
			return writeOff;
		}

		public static WriteOff GetPending(long pId, long lId) {
			var writeOff = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<WriteOff> (OperationType.WriteOff, pId, lId);
			if (writeOff != null) {
				writeOff.LoadDetails ();
				writeOff.IsDirty = false;
			}
			return writeOff;
		}

		public Operation GetByOperationId (long operationId) {
			return GetById (operationId);
		}

		public Operation GetPendingOperation (long pId, long lId) {
			return GetPending (pId, lId);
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
				// A new id switches off pruning; otherwise the existing id is kept and empty
				// details are removed after the write.
				if (state == OperationState.Pending || state == OperationState.Edit || state == OperationState.New) {
					this.id = this.CreateNewId ();
					keepOldDetails = false;
				}
				
				// Save the details
				Configuration.DataProviderExtender.AddUpdateWriteOff (this, this.details.ToArray (), BusinessDomain.AppConfiguration.AllowNegativeAvailability);
				
				if (keepOldDetails) {
					base.RemoveAllEmptyDetails ();
				}
				
				transaction.Complete ();
			} finally {                    
				transaction.Dispose ();                
			}
		}
		#endregion
	}
	
	#region WriteOffDetail

	public class WriteOffDetail : PriceInOperationDetail
	{
		#region Constructors
		
		public WriteOffDetail () {
			this.sign = -1;
			// With lot management on, the lot starts at -1; otherwise it is fixed at 1.
			this.lotId = BusinessDomain.AppConfiguration.ItemsManagementUseLots ? -1 : 1;
		}

		#endregion
				
		public override bool UsesSavedLots {
			get { return true; }
		}
		
		/// <summary>
		/// The detail's own usePriceIn value takes priority. When it is null, the purchase price is
		/// used unless the logged user has HideItemsPurchasePrice set; for example, null with the
		/// flag set gives false.
		/// </summary>
		protected override bool GetUsePriceIn () {
			var usePriceInOfDetail = this.usePriceIn;
			return usePriceInOfDetail ?? !BusinessDomain.LoggedUser.HideItemsPurchasePrice;
		}
	}
	#endregion
}
