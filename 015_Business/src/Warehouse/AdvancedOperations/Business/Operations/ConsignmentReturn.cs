/*
 * Consignment returns, read and written through the common data access provider rather than the
 * consignment extender, with prices locked. GetById and GetPending load details and reset IsDirty.
 * Commit may hand a pending edit to RequestOperationEdit. Otherwise it saves inside a transaction,
 * then invalidates the items cache before the save hooks run. Return lines carry the
 * RemainingConsignedQuantity that Consignment.LoadConsignment fills in, and they accept a quantity
 * of zero.
 */
namespace Warehouse.AdvancedOperations.Business.Operations {
    using System;
    using Warehouse.Data;
    using Warehouse.Business.Operations;
    using Warehouse.Business;
    using Mono.Addins;
    using Warehouse.Data.Model;
    using Warehouse.Business.Entities;
    using Warehouse.Business.Documents;

    [Extension("/Warehouse/Business/Operations")]
    public class ConsignmentReturn : OperationWithPropertiesBase<ConsignmentReturnDetail>, IAdditionalOperation {

        public ConsignmentReturn() {
            this.operationType = OperationType.ConsignmentReturn;
        }

        public override bool PricesEditable { get { return false; } }

        public OperationType Type {
            get { return this.operationType; }
        }

        public Operation GetByOperationId(long operationId) {
            return GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, long? refDocId) {
            return GetPending(pId, lId, refDocId);
        }

        public static IManageableListModel<ConsignmentReturn> GetAll(DataQuery dataQuery, bool all = false) {
            return Configuration.DataProviderExtender.GetAllConsignmentReturns<ConsignmentReturn>(dataQuery);
        }

        /// <summary>
        /// Returns null when not found; unlike Consignment, there is no retrieval mode to set.
        /// </summary>
        public static ConsignmentReturn GetById(long id) {
            ConsignmentReturn consigReturn = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<ConsignmentReturn>(OperationType.ConsignmentReturn, id);
            if (consigReturn != null) {
                consigReturn.LoadDetails(false);
                consigReturn.IsDirty = false;
            }
            return consigReturn;
        }

        public static ConsignmentReturn GetPending(long pId, long lId, long? refDocId) {
            ConsignmentReturn operation = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<ConsignmentReturn>(OperationType.ConsignmentReturn, pId, lId);
            if (operation != null) {
                operation.LoadDetails(false, refDocId);
                operation.IsDirty = false;
            }
            return operation;
        }

        public override void Commit() {
            // When this is a pending edit and RequestOperationEdit returns true, nothing is saved
            // here.
            if (this.isPendingEdit && BusinessDomain.RequestOperationEdit(this)) { return; }

            using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider, System.Data.IsolationLevel.ReadCommitted)) {
                transaction.SnapshotObject(this);
                bool insertMode = true;

                // Unlike Consignment, a Pending return also gets a new id, and no reference id is
                // assigned.
                if (this.State == OperationState.New || this.State == OperationState.Pending || this.State == OperationState.Corrected) {
                    this.id = this.CreateNewId(); insertMode = false;
                }

                BusinessDomain.DataAccessProvider.AddUpdateOperation(this, this.details,
                    BusinessDomain.AppConfiguration.SubtractRestaurantOrdersFromAvailability,
                    BusinessDomain.AppConfiguration.ItemsManagementType,
                    BusinessDomain.AppConfiguration.AllowNegativeAvailability,
                    DataField.OperationPriceOutType
                );

                // The cache is invalidated before AfterOperationSaved, and both run before the
                // transaction completes.
                InvalidateItemsCache();
                base.AfterOperationSaved(insertMode);
                transaction.Complete();
            }
        }

        /// <summary>
        /// cancellingOperation is always passed to the base as false.
        /// </summary>
        public override void LogChanges(bool cancellingOperation, bool logNewDetailChanges = true) {
            base.LogChanges(false, logNewDetailChanges);
        }

    }

    /// <summary>
    /// Return line with sign 1, set by Consignment.LoadConsignment through IConsignable.
    /// </summary>
    public class ConsignmentReturnDetail : PriceOutOperationDetail, IConsignable {
        public ConsignmentReturnDetail() {
            this.sign = 1;
        }

        public override bool UsesSavedLots { get { return true; } }

        double remainingConsignedQuantity;
        public double RemainingConsignedQuantity {
            get { return this.remainingConsignedQuantity; }
            set { this.remainingConsignedQuantity = value; }
        }

        /// <summary>
        /// Zero passes, which keeps lines whose quantities LoadConsignment resets to 0 outside edit
        /// mode.
        /// </summary>
        protected override bool ValidateQuantityValue() {
            return this.quantity >= 0;
        }
    }
}
