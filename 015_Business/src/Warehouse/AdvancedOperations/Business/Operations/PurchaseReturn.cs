/*
 * Defines the purchase return document and its line type, registered through Mono.Addins. Commit
 * first splits prepared payments into paid and received arrays, then saves everything in one
 * transaction. A new, memorized or pending-edit return gets a fresh id, and all its payments are
 * pointed at that id. Lots are evaluated, and the operation is written with the availability and
 * lot settings from the configuration. Properties and payments are then committed, flagged as
 * completely returned when an existing return has no quantity left. Cash payments with a negative
 * id become income entries in the cash book. Lines carry sign -1 and reuse saved lots.
 */
using Mono.Addins;
using System.Collections.Generic;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Data.Model;
using System.Linq;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    [Extension("/Warehouse/Business/Operations")]
    public class PurchaseReturn : OperationWithPropertiesBase<PurchaseReturnDetail>, IAdditionalOperation
    {
        #region Ctor
        public PurchaseReturn()
        {
            operationType = OperationType.PurchaseReturn;
        }
        #endregion

        #region Props

        /// <summary>
        /// Always true here, so advance payments can be used against purchase returns.
        /// </summary>
        public override bool CanUseAdvancePayments
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Also always true, so payments owed by us can be applied.
        /// </summary>
        public override bool CanUsePaymentsOwedByUs
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Methods

        #region Cashbook

        protected override void UpdateCashBook(IEnumerable<Payment> paidPayments)
        {
            // Only cash payments with a negative Id produce entries. Example: payments with ids -1
            // (cash), 5 (cash) and -2 (card) yield one entry, for -1. Each entry is booked as
            // income with the PurchaseReturn turnover type at this return's location.
            var cashBookEntries = paidPayments.Where(a => a.Id < 0 && a.Type.BaseType == BasePaymentType.Cash).Select(a =>
                new CashBookEntry(a)
                {
                    PaymentDirection = TurnoverDirection.Income,
                    LocationId = LocationId,
                    TurnoverType = TurnoverType.PurchaseReturn,
                    DescriptionTemplate = Translator.GetString(Translations.Product_expense_on_supplier_return)
                }).ToArray();

            // The already built entries are passed on in place of the raw payments.
            base.UpdateCashBook(cashBookEntries);
        }

        #endregion 

        #region Public

        public override void Commit()
        {
            // PreparePaymentsData returns the paid payments and fills receivedPayments through the
            // out argument; false is passed as its flag.
            var paidPayments = PreparePaymentsData(false, out var receivedPayments);
            CommitWithPayments(receivedPayments, paidPayments);
        }

        void CommitWithPayments(Payment[] receivedPayments, Payment[] paidPayments)
        {
            // When an edit is pending and RequestOperationEdit returns true, this method returns
            // before any payment or operation is saved.
            if (isPendingEdit && BusinessDomain.RequestOperationEdit(this))
                return;

            var operationIsMemorized = true;
            var transaction = new DbTransaction(BusinessDomain.DataAccessProvider);
            using (transaction)
            {
                // The operation is snapshotted before its id changes; each payment is snapshotted
                // the same way below, before its OperationId is set.
                transaction.SnapshotObject(this);
                var state = State;
                // Only in these three states is a new id taken and copied to every paid and
                // received payment. Payments of an existing return keep their OperationId.
                if (state == OperationState.Memorized || state == OperationState.PendingEdit || state == OperationState.New)
                {
                    id = CreateNewId();

                    foreach (var payment in paidPayments)
                    {
                        transaction.SnapshotObject(payment);
                        payment.OperationId = Id;
                    }

                    foreach (var payment in receivedPayments)
                    {
                        transaction.SnapshotObject(payment);
                        payment.OperationId = Id;
                    }

                    operationIsMemorized = false;
                }

                // Lots are evaluated on every commit, before the details are written.
                LotsEvaluate(Details);

                // operationIsMemorized is still true only for states other than the three above,
                // so only existing returns load their properties.
                if (operationIsMemorized)
                    LoadAllProperties();

                // The configuration supplies three settings to the save: whether restaurant orders
                // reduce availability, the items management type, and whether availability may go
                // negative.
                BusinessDomain.DataAccessProvider.AddUpdateOperation(
                        this,
                        details,
                        BusinessDomain.AppConfiguration.SubtractRestaurantOrdersFromAvailability,
                        BusinessDomain.AppConfiguration.ItemsManagementType,
                        BusinessDomain.AppConfiguration.AllowNegativeAvailability);
        
                // True only for an existing return whose every detail has zero quantity. A new
                // return is never flagged, and an existing return with no details counts as
                // completely returned, because All is true on an empty sequence.
                var completelyReturned = operationIsMemorized && details.All(a => Number.IsZero(a.Quantity));
                // The completely-returned flag is passed on to both the property commit and the
                // payment commit.
                CommitProperties(true, completelyReturned);

                CommitPayments(receivedPayments, paidPayments, operationIsMemorized, completelyReturned);

                AfterOperationSaved(operationIsMemorized);

                transaction.Complete();
            }
        }

        public override void AppendDetail(OperationDetail detail, bool fullCopy)
        {
            // Any operation detail is wrapped in a new PurchaseReturnDetail copy, so the details
            // list holds only this line type.
            details.Add(new PurchaseReturnDetail(detail, fullCopy));
        }

        public static PurchaseReturn GetById(long id)
        {
            var PurchaseReturn = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<PurchaseReturn>(OperationType.PurchaseReturn, id);
            if (PurchaseReturn != null)
            {
                PurchaseReturn.LoadDetails();
                PurchaseReturn.IsDirty = false;
            }

            return PurchaseReturn;
        }

        public static PurchaseReturn GetPending(long pId, long lId, long? refDocId)
        {
            var purchaseReturn = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<PurchaseReturn>(OperationType.PurchaseReturn, pId, lId);
            if (purchaseReturn != null)
            {
                purchaseReturn.LoadDetails(refDocId: refDocId);
                purchaseReturn.IsDirty = false;
            }

            return purchaseReturn;
        }
        #endregion

        #region Interface IOperation
        public OperationType Type
        {
            get { return this.operationType; }
        }

        public Operation GetByOperationId(long operationId)
        {
            return PurchaseReturn.GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, long? refDocId)
        {
            return PurchaseReturn.GetPending(pId, lId, refDocId);
        }
        #endregion

        /// <summary>
        /// No partner or location filters are added here; the query is passed to the provider as
        /// given.
        /// </summary>
        public static IManageableListModel<PurchaseReturn> GetAll(DataQuery dataQuery)
        {
            return BusinessDomain.DataAccessProvider.GetAllPurchaseReturns<PurchaseReturn>(dataQuery);
        }
        #endregion
    }

    public class PurchaseReturnDetail : PriceInOperationDetail
    {
        #region Ctor
        public PurchaseReturnDetail(): base()
        { 
            // Negative sign for these lines, and lotId depends on ItemsManagementUseLots: -1 when
            // lots are used, otherwise 1.
            sign = -1;
            lotId = BusinessDomain.AppConfiguration.ItemsManagementUseLots ? -1 : 1;
        }

        /// <summary>
        /// Chaining to this() sets sign and lotId before Populate copies from the source detail.
        /// </summary>
        public PurchaseReturnDetail(OperationDetail detail, bool fullCopy) : this()
        {
            Populate(detail, fullCopy);
        }
        #endregion

        #region Props

        /// <summary>
        /// Always true, so lines work from lots already saved.
        /// </summary>
        public override bool UsesSavedLots
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores the new original price and calls the after-evaluate hook with the old one.
        /// checkForChange is accepted but never read here, so no purchase price change check runs.
        /// </summary>
        public override void OriginalPriceInEvaluate(double value, Operation operation = null, bool checkForChange = true)
        {
            var oldOriginalPriceIn = OriginalPriceIn;
            OriginalPriceIn = value;

            OnAfterPriceInEvaluate(operation, oldOriginalPriceIn);
        }
        #endregion
    }
}
