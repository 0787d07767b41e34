/*
 * Defines the offer document and its line type, which Mono.Addins registers as an extension.
 * Commit saves an offer and its details inside one database transaction. A new, memorized or
 * pending-edit offer first gets a fresh id; any other offer keeps its id and is updated in place.
 * The static GetAll, GetById and GetPending read offers back, and the interface members simply
 * forward to them. OfferDetail lines are built with sign 0 and lotId 1.
 */
using System;
using Mono.Addins;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Data.Model;


namespace Warehouse.AdvancedOperations.Business.Operations
{
    /// <summary>
    /// Registers the class under the Mono.Addins path "/Warehouse/Business/Operations" so the
    /// add-in engine can find it there.
    /// </summary>
    [Extension("/Warehouse/Business/Operations")]
    public class Offer : OperationWithPropertiesBase<OfferDetail>, IAdditionalOperation
    {
        /// <summary>The restriction of the offers (the main menu's item), which printing them asks for.</summary>
        public const string TypeKey = "mnuOperOffers";

        #region Ctor
        public Offer()
        {
            operationType = OperationType.Offer;
        }
        #endregion

        #region Methods

        #region Public        
        public override void Commit()
        {
            // A pending edit is first handed to RequestOperationEdit; when that returns true,
            // Commit returns without opening a transaction or saving anything.
            if (isPendingEdit && BusinessDomain.RequestOperationEdit(this))
                return;

            var transaction = new DbTransaction(BusinessDomain.DataAccessProvider);
            using (transaction)
            {
                // The snapshot is taken before id or properties change. If an exception skips
                // Complete, the using block disposes the transaction without completing it.
                transaction.SnapshotObject(this);
                LogChanges();
                var operationIsMemorized = true;

                var state = State;
                // Example: a New offer gets a new id and operationIsMemorized becomes false. An
                // offer in any other state keeps its id, and the flag stays true for the save and
                // finalize calls below.
                if (state == OperationState.Memorized || state == OperationState.PendingEdit || state == OperationState.New)
                {
                    id = CreateNewId();
                    operationIsMemorized = false;
                }
                // Runs in every state, so properties are loaded for new offers as well as existing
                // ones, before the details are written.
                LoadAllProperties();

                
                BusinessDomain.DataAccessProvider.AddUpdateOperation(this, details);
                CommitPropertiesAndFinalize(operationIsMemorized, autoManageLocations: true);

                AfterOperationSaved(operationIsMemorized);

                transaction.Complete();
            }
        }

        public static LazyListModel<Offer> GetAll(DataQuery dataQuery)
        {
            AddPartnerLocationFilters(ref dataQuery, true, true);

            return BusinessDomain.DataAccessProvider.GetAllOffers<Offer>(dataQuery);
        }

        public static Offer GetById(long orderId)
        {
            // Returns null when no offer matches orderId, and then no details are loaded.
            var offer = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<Offer>(OperationType.Offer, orderId);
            if (offer != null)
            {
                offer.LoadDetails();
                // Cleared after LoadDetails so that an offer just read from the database does not
                // count as modified.
                offer.IsDirty = false;
            }

            return offer;
        }

        public static Offer GetPending(long pId, long lId, Int64? refDocId)
        {
            // The pending offer is looked up by pId and lId alone; refDocId only narrows which
            // details LoadDetails brings in.
            var offer = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<Offer>(OperationType.Offer, pId, lId);
            if (offer != null)
            {
                offer.LoadDetails(refDocId: refDocId);
                offer.IsDirty = false;
            }

            return offer;
        }
        #endregion

        #region Interface IOperation
        public OperationType Type
        {
            get { return this.OperationType; }
        }

        public Operation GetByOperationId(long operationId)
        {
            return Offer.GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, Int64? refDocId)
        {
            return Offer.GetPending(pId, lId, refDocId);
        }
        #endregion
        #endregion
    }

    public class OfferDetail : PriceOutOperationDetail
    {
        #region Ctor
        public OfferDetail() : base()
        {
            // The stored sign is 0, while SignForAvailabilityWarning reports -1, so the
            // availability warning uses a direction separate from this sign.
            sign = 0;
            lotId = 1;
        }
        #endregion

        #region Props

        public override int SignForAvailabilityWarning
        {
            get
            {
                return -1;
            }
        }

        #endregion
    }
}
