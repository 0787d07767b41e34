/*
 * Defines a sales order operation, registered as an add-in extension under the business operations
 * path, whose lines are SalesOrderDetail objects. Commit saves the order and its lines inside one
 * database transaction. The static GetAll, GetById and GetPending load orders through the data
 * providers, and the IAdditionalOperation members forward to them. A loaded order has its details
 * read and is marked unmodified before it is returned.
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
    public class SalesOrder : OperationWithPropertiesBase<SalesOrderDetail>, IAdditionalOperation
    {
        public SalesOrder()
        {
            base.operationType = OperationType.SalesOrder;
        }

        public override void Commit()
        {
            // When a pending edit is handed to RequestOperationEdit and that returns true, Commit
            // returns without saving anything itself.
            if (this.isPendingEdit && BusinessDomain.RequestOperationEdit(this))
            {
                return;
            }

            using (var tr = new DbTransaction(BusinessDomain.DataAccessProvider))
            {
                tr.SnapshotObject(this);
                
                this.LogChanges(false, true);

                bool entryExists = true;

                // New, NewForEdit and Pending orders get a fresh id and count as not yet stored;
                // any other state loads all properties before the save.
                switch (this.State)
                {
                    case OperationState.NewForEdit:
                    case OperationState.Pending:
                    case OperationState.New:
                        entryExists = false;
                        this.id = this.CreateNewId();
                        break;

                    default:
                        LoadAllProperties();
                        break;
                }

                // Runs only after the switch, so a new order already carries its new id when it is
                // written with its details.
                BusinessDomain.DataAccessProvider.AddUpdateOperation(this, this.details);

                this.CommitPropertiesAndFinalize(entryExists);

                this.AfterOperationSaved(entryExists);

                // Complete is the last step, so an exception in any step above leaves the
                // transaction uncompleted when it is disposed.
                tr.Complete();
            }
        }

        public override void AppendDetail(OperationDetail detail, bool fullCopy)
        {
            // Each appended line is copied into a new SalesOrderDetail, whichever detail type it
            // came from.
            details.Add(new SalesOrderDetail(detail, fullCopy));
        }

        public static new IManageableListModel<SalesOrder> GetAll(DataQuery dataQuery)
        {
            Operation.AddPartnerLocationFilters(ref dataQuery, true, true);
            return DataProviderExtender.GetAllSalesOrders<SalesOrder>(dataQuery);
        }

        public static new SalesOrder GetById(long orderId)
        {
            var output = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<SalesOrder>(OperationType.SalesOrder, orderId);

            if(output != null)
            {
                output.LoadDetails();
                // Cleared after LoadDetails, so the order starts out unmodified.
                output.IsDirty = false;
            }
            return output;
        }

        public static new SalesOrder GetPending(long pId, long lId, long? refDocId)
        {
            // The pending order is looked up by pId and lId only; refDocId is used just when
            // loading its details.
            var output = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<SalesOrder>(OperationType.SalesOrder, pId, lId);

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
