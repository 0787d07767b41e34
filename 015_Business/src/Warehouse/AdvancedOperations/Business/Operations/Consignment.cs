/*
 * Consignment operations, loaded and saved through the configured data extender, plus static
 * helpers that copy consignment balances onto the details of other operations. GetById and
 * GetPending fetch the header, set RetrievalMode, load details and then reset IsDirty.
 * RetrievalMode must be set before details load because LoadDetailsInternal passes it to
 * GetConsignmentDetails. Commit assigns ids inside a transaction and stamps every detail with the
 * reference id. LoadConsignment relies on that id to match details to consignments. It also relies
 * on the RemainingQuantity that each ConsignmentDetail carries.
 */
namespace Warehouse.AdvancedOperations.Business.Operations {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Warehouse.Data;
    using Warehouse.Business.Operations;
    using Warehouse.Business;
    using Warehouse.Business.Entities;
    using Warehouse.AdvancedOperations.Business.Data;
    using Mono.Addins;
    using Warehouse.Data.Model;

    [Extension("/Warehouse/Business/Operations")]
    public class Consignment : OperationWithPropertiesBase<ConsignmentDetail>, IAdditionalOperation {

        public Consignment() {
            this.operationType = OperationType.Consignment;
        }

        /// <summary>
        /// LoadConsignment loads with SimpleListData, while the other loaders use FullData.
        /// </summary>
        RetrievalMode retrievalMode = RetrievalMode.FullData;
        public RetrievalMode RetrievalMode {
            get { return retrievalMode; }
            set { retrievalMode = value; }
        }

        public OperationType Type {
            get { return this.operationType; }
        }

        public static IManageableListModel<Consignment> GetAll(DataQuery dataQuery, bool includeIncomplete = false) {
            return Configuration.DataProviderExtender.GetAllConsignments<Consignment>(dataQuery, includeIncomplete);
        }

        /// <summary>
        /// LoadDetails runs after the mode is set and before IsDirty is reset, so loading does not
        /// count as an edit; returns null when no consignment has the id.
        /// </summary>
        public static Consignment GetById(long operationId, RetrievalMode retrievalMode = RetrievalMode.FullData) {
            Consignment consignment = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<Consignment>(OperationType.Consignment, operationId);
            if (consignment != null) {
                consignment.RetrievalMode = retrievalMode;
                consignment.LoadDetails(false);
                consignment.IsDirty = false;
            }
            return consignment;
        }

        public static Consignment GetPending(long pId, long lId, long? refDocId) {
            Consignment consignment = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<Consignment>(OperationType.Consignment, pId, lId);
            if (consignment != null) {
                consignment.RetrievalMode = RetrievalMode.FullData;
                consignment.LoadDetails(false, refDocId);
                consignment.IsDirty = false;
            }
            return consignment;
        }

        protected override void LoadDetailsInternal(bool loadCorrections) {
            // detailsLoaded is set only after OnDetailsLoaded, so repeat calls return early
            // without refetching.
            if (this.detailsLoaded) { return; }
            IDataAccessExtender dataAccessExtender = Configuration.DataProviderExtender;

            this.details.Clear();
            this.details.AddRange(dataAccessExtender.GetConsignmentDetails<ConsignmentDetail>(this.RetrievalMode, this.id, this.partnerId, this.locationId));
            base.RemoveMergedPendingDetail(this.details);

            // referenceDocumentId takes each detail's value in turn, so the last detail wins; with
            // no details it keeps its previous value.
            foreach (ConsignmentDetail detail in this.details) {
                this.referenceDocumentId = detail.ReferenceDocumentId;
                detail.IsDirty = false;
            }

            this.OnDetailsLoaded();
            this.detailsLoaded = true;
        }

        public Operation GetByOperationId(long operationId) {
            return GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, long? refDocId) {
            return GetPending(pId, lId, refDocId);
        }

        public override void Commit() {
            using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider, System.Data.IsolationLevel.ReadCommitted)) {
                transaction.SnapshotObject(this);
                bool insertMode = true;

                // New and corrected consignments get a fresh id that is also their reference id;
                // the flag later passed to AfterOperationSaved stays true only when the existing
                // id is kept.
                if ((this.State == OperationState.New || this.State == OperationState.Corrected)) {
                    this.referenceDocumentId = this.id = this.CreateNewId(); insertMode = false;
                }

                // Each detail gets the header's reference id, which LoadConsignment later matches
                // through ReferenceDocumentId.
                foreach (var detail in this.details) {
                    detail.ReferenceDocumentId = this.referenceDocumentId;
                }

                Configuration.DataProviderExtender.AddUpdateConsignment<ConsignmentDetail>(
                    this, this.details,
                    BusinessDomain.AppConfiguration.SubtractRestaurantOrdersFromAvailability,
                    BusinessDomain.AppConfiguration.AllowNegativeAvailability,
                    BusinessDomain.AppConfiguration.ItemsManagementType
                );

                base.AfterOperationSaved(insertMode);

                transaction.Complete();
            }
        }

        /// <summary>
        /// The Where is evaluated lazily, so each detail is checked against the consignments
        /// already added: details referencing 5, 5 and 7 load consignment 5 once and 7 once. A
        /// reference that finds no consignment throws ArgumentException.
        /// </summary>
        public static void LoadConsignment<T>(Operation<T> operation, bool edit) where T : OperationDetail, new() {
            List<Consignment> consignments = new List<Consignment>(operation.Details.Count);

            foreach (Consignment consignment in operation.Details.Where(a => consignments.All(c => c.Id != a.ReferenceDocumentId)).Select(a => GetById(a.ReferenceDocumentId, RetrievalMode.SimpleListData))) {
                if (consignment == null)
                    throw new ArgumentException(String.Format("Detail '{0}' of operation '{1}' is not a valid consignment.", operation.Id, operation.ReferenceDocumentId), "operation");
                consignments.Add(consignment);
            }

            LoadConsignment(operation, consignments, edit);
        }


        /// <summary>
        /// T's details must implement IConsignable, or the casts below throw InvalidCastException.
        /// </summary>
        public static void LoadConsignment<T>(Operation<T> operation, IEnumerable<Consignment> consignments, bool edit) where T : OperationDetail, new() {
            foreach (Consignment consignment in consignments) {
                var operationDetails = operation.Details;

                // Outside edit, similar details collapse into the first of each group; j counts
                // down so RemoveAt shifts no index not yet visited. This runs once per
                // consignment, and later passes find nothing left to merge.
                if (!edit) {
                    // merge regular details
                    for (int i = 0; i < operationDetails.Count - 1; i++) {
                        var d1 = operationDetails[i];
                        for (int j = operationDetails.Count - 1; j > i; j--) {
                            var d2 = operationDetails[j];
                            if (d1.IsSimilar(d2)) {
                                operationDetails.RemoveAt(j);
                            }
                        }
                    }
                }

                // merge consignment details.
                foreach (var cd in consignment.Details) {
                    var detail = operationDetails.FirstOrDefault(a => a.IsSimilar(cd));
                    if (detail != null) {
                        // Only the first similar detail is updated. When editing, the detail's own
                        // quantity is added back, so a remaining quantity of 3 and a detail
                        // quantity of 2 give 5; otherwise the remaining quantity is copied and all
                        // quantities are reset to 0.
                        if (edit) {
                            ((IConsignable) detail).RemainingConsignedQuantity = cd.RemainingQuantity + detail.Quantity;
                        } else {
                            ((IConsignable) detail).RemainingConsignedQuantity = cd.RemainingQuantity;
                            detail.Quantity = 0;
                            detail.MaxQuantity = 0;
                            detail.OriginalQuantity = 0;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Consignment line with sign -1, opposite to ConsignmentReturnDetail, whose RemainingQuantity
    /// column feeds LoadConsignment.
    /// </summary>
    public class ConsignmentDetail : PriceOutOperationDetail {
        public ConsignmentDetail() {
            this.sign = -1;
        }

        double remainingQuantity;
        [DbColumn(DataField.RemainingQuantity)]
        public double RemainingQuantity {
            get { return this.remainingQuantity; }
            set { this.remainingQuantity = value; }
        }
    }
}
