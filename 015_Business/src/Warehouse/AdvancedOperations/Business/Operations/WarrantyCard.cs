/*
 * Defines a warranty card operation, registered as an add-in extension, whose lines are
 * WarrantyCardDetail objects. Commit writes the card and its lines inside one database transaction
 * and completes it last. The static loaders read cards through the data providers, and the
 * IAdditionalOperation members forward to them.
 */
namespace Warehouse.AdvancedOperations.Business.Operations
{
    using Warehouse.Business.Operations;
    using Mono.Addins;
    using Warehouse.Business;
    using static Configuration;
    using Data;
    using Warehouse.Data;
    using Warehouse.Data.Model;
    using System;
    using System.Transactions;

    [Extension("/Warehouse/Business/Operations")]
    public class WarrantyCard: OperationWithPropertiesBase<WarrantyCardDetail>, IAdditionalOperation
    {
        public WarrantyCard()
        {
            this.operationType = OperationType.WarrantyCard;
        }

        public override void Commit()
        {
            if (this.isPendingEdit && BusinessDomain.RequestOperationEdit(this))
            {
                return;
            }

            using (var tr = new DbTransaction(BusinessDomain.DataAccessProvider))
            {
                tr.SnapshotObject(this);

                bool entryExists = true;

                // New, NewForEdit and Pending cards get a fresh id and count as not yet stored;
                // any other state loads all properties before the save.
                switch (this.State)
                {
                    case OperationState.NewForEdit:
                    case OperationState.Pending:
                    case OperationState.New:
                        this.id = this.CreateNewId();
                        entryExists = false;
                        break;

                    default:
                        LoadAllProperties();
                        break;
                }

                BusinessDomain.DataAccessProvider.AddUpdateOperation(this, this.details);

                this.CommitPropertiesAndFinalize(entryExists);

                this.AfterOperationSaved(entryExists);

                tr.Complete();
            }
        }

        public static new IManageableListModel<WarrantyCard> GetAll(DataQuery dataQuery)
        {
            // Unlike the sales order loader, this one adds no partner or location filters: the
            // query goes to the provider unchanged.
            return DataProviderExtender.GetAllWarrantyCards<WarrantyCard>(dataQuery);
        }

        public static new WarrantyCard GetById(long id)
        {
            var output = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<WarrantyCard>(OperationType.WarrantyCard, id);

            if (output != null)
            {
                output.LoadDetails();
                // Cleared after the details load, so a loaded card starts out unmodified.
                output.IsDirty = false;
            }
            return output;
        }

        public static new WarrantyCard GetPending(long pId, long lId, long? refDocId)
        {
            // The pending card is looked up by pId and lId; refDocId is only passed on to
            // LoadDetails.
            var output = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<WarrantyCard>(OperationType.WarrantyCard, pId, lId);

            if (output != null)
            {
                output.LoadDetails(false, refDocId);
                output.IsDirty = false;
            }
            return output;
        }

        public OperationType Type { get { return base.OperationType; } }

        public Operation GetByOperationId(long operationId)
        {
            return GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, long? refDocId)
        {
            return GetPending(pId, lId, refDocId);
        }
    }
}
