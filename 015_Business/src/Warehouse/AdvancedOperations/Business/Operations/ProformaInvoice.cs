/*
 * Defines the proforma invoice document and its line type, which Mono.Addins registers as an
 * extension. Commit saves the invoice and its details in one database transaction. A new,
 * memorized or pending-edit invoice first gets a fresh id. Any other invoice has its properties
 * loaded and is then updated under its existing id. The static GetAll, GetById and GetPending read
 * invoices back, and the interface members forward to them. ProformaInvoiceDetail lines start with
 * sign 0 and lotId 1.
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
    [Extension("/Warehouse/Business/Operations")]
    public class ProformaInvoice : OperationWithPropertiesBase<ProformaInvoiceDetail>, IAdditionalOperation
    {
        #region Ctor
        public ProformaInvoice()
        {
            operationType = OperationType.ProformaInvoice;
        }
        #endregion

        #region Methods

        #region Public        
        public override void Commit()
        {
            // When an edit is pending and RequestOperationEdit returns true, the method returns
            // before any transaction is opened.
            if (isPendingEdit && BusinessDomain.RequestOperationEdit(this))
                return;

            var transaction = new DbTransaction(BusinessDomain.DataAccessProvider);
            using (transaction)
            {
                // The snapshot is taken before id changes. If an exception skips Complete, the
                // using block disposes the transaction uncompleted.
                transaction.SnapshotObject(this);
                LogChanges();
                var operationIsMemorized = true;

                var state = State;
                // These three states take a new id and set operationIsMemorized to false. Every
                // other state keeps its id, loads all properties first, and passes true to the
                // finalize and after-save calls.
                if (state == OperationState.Memorized || state == OperationState.PendingEdit || state == OperationState.New)
                {
                    id = CreateNewId();
                    operationIsMemorized = false;
                }
                else
                    LoadAllProperties();

                BusinessDomain.DataAccessProvider.AddUpdateOperation(this, details);
                // Unlike Offer, no autoManageLocations argument is passed here, so the parameter's
                // default applies.
                CommitPropertiesAndFinalize(operationIsMemorized);

                AfterOperationSaved(operationIsMemorized);

                transaction.Complete();
            }
        }

        public static LazyListModel<ProformaInvoice> GetAll(DataQuery dataQuery)
        {
            // Both partner and location filters are added to the query before it reaches the data
            // provider.
            AddPartnerLocationFilters(ref dataQuery, true, true);

            return BusinessDomain.DataAccessProvider.GetAllProformaInvoices<ProformaInvoice>(dataQuery);
        }

        public static ProformaInvoice GetById(long id)
        {
            // Null when nothing matches the id; details load only for a found invoice.
            var ProformaInvoice = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<ProformaInvoice>(OperationType.ProformaInvoice, id);
            if (ProformaInvoice != null)
            {
                ProformaInvoice.LoadDetails();
                // Reset after loading details so a freshly read invoice starts out unmodified.
                ProformaInvoice.IsDirty = false;
            }

            return ProformaInvoice;
        }
        public static ProformaInvoice GetPending(long pId, long lId, Int64? refDocId)
        {
            // Found by pId and lId; refDocId is used only when loading the details.
            var ProformaInvoice = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<ProformaInvoice>(OperationType.ProformaInvoice, pId, lId);
            if (ProformaInvoice != null)
            {
                ProformaInvoice.LoadDetails(refDocId: refDocId);
                ProformaInvoice.IsDirty = false;
            }

            return ProformaInvoice;
        }
        #endregion

        #region Interface IOperation
        public OperationType Type
        {
            get { return this.OperationType; }
        }

        public Operation GetByOperationId(long operationId)
        {
            return ProformaInvoice.GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, Int64? refDocId)
        {
            return ProformaInvoice.GetPending(pId, lId, refDocId);
        }
        #endregion
        #endregion
    }

    public class ProformaInvoiceDetail : PriceOutOperationDetail
    {
        #region Ctor
        public ProformaInvoiceDetail() : base()
        {
            // Lines are stored with sign 0, while the availability warning below is told -1.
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
