/*
 * Defines the purchase order document and its priced-in line type, registered through Mono.Addins.
 * Commit saves an order in a transaction: new, memorized or pending-edit orders first get a fresh
 * id, and other orders load their properties and are updated in place. Promotions are checked at
 * two points: on the whole order after its details load, and on each line after it evaluates an
 * item. When the configuration asks for it, a line's purchase price and discount start from the
 * last purchase of that item at the location. Whenever a line's original price changes, a purchase
 * price change check follows.
 */
using Mono.Addins;
using Warehouse.Business.Operations;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Data.Model;
using System;

namespace Warehouse.AdvancedOperations.Business.Operations
{
    [Extension("/Warehouse/Business/Operations")]
    public class PurchaseOrder : OperationWithPropertiesBase<PurchaseOrderDetail>, IAdditionalOperation
    {
        #region Ctor
        public PurchaseOrder()
        {
            operationType = OperationType.PurchaseOrder;
        }
        #endregion

        #region Methods

        #region Public        
        public override void Commit()
        {
            // If an edit is pending and RequestOperationEdit returns true, nothing is saved here.
            if (isPendingEdit && BusinessDomain.RequestOperationEdit(this))
                return;

            var transaction = new DbTransaction(BusinessDomain.DataAccessProvider);
            using (transaction)
            {
                // The snapshot is taken before the id is reassigned. If Complete is not reached,
                // the transaction is disposed uncompleted.
                transaction.SnapshotObject(this);
                LogChanges();
                var operationIsMemorized = true;

                var state = State;
                // The three states below get a fresh id with operationIsMemorized false. Any other
                // state loads all properties and keeps the flag true.
                if (state == OperationState.Memorized || state == OperationState.PendingEdit || state == OperationState.New)
                {
                    id = CreateNewId();
                    operationIsMemorized = false;
                }
                else
                    LoadAllProperties();

                BusinessDomain.DataAccessProvider.AddUpdateOperation(this, details);
                CommitPropertiesAndFinalize(operationIsMemorized);

                AfterOperationSaved(operationIsMemorized);

                transaction.Complete();
            }
        }

        /// <summary>
        /// Partner and location filters are added to the query before the provider builds the list.
        /// </summary>
        public static IManageableListModel<PurchaseOrder> GetAll(DataQuery dataQuery)
        {
            AddPartnerLocationFilters(ref dataQuery, true, true);

            return BusinessDomain.DataAccessProvider.GetAllPurchaseOrders<PurchaseOrder>(dataQuery);
        }

        public static PurchaseOrder GetById(long orderId)
        {
            // Null when no purchase order has orderId; details load only for a found order.
            var purchaseOrder = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<PurchaseOrder>(OperationType.PurchaseOrder, orderId);
            if (purchaseOrder != null)
            {
                purchaseOrder.LoadDetails();
                // Cleared after LoadDetails so a newly read order is not reported as modified.
                purchaseOrder.IsDirty = false;
            }

            return purchaseOrder;
        }

        public static PurchaseOrder GetPending(long pId, long lId, Int64? refDocId)
        {
            // Looked up by pId and lId; refDocId only affects which details are loaded.
            var purchaseOrder = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<PurchaseOrder>(OperationType.PurchaseOrder, pId, lId);
            if (purchaseOrder != null)
            {
                purchaseOrder.LoadDetails(refDocId: refDocId);
                purchaseOrder.IsDirty = false;
            }

            return purchaseOrder;
        }

        public override void OnDetailsLoaded()
        {
            base.OnDetailsLoaded();
            // Runs after the base handling, so the promotion check sees the loaded details.
            CheckForCurrentPromotion();
        }

        #endregion



        #region Interface IOperation

        public OperationType Type
        {
            get { return this.OperationType; }
        }

        public Operation GetByOperationId(long operationId)
        {
            return GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, Int64? refDocId)
        {
            return GetPending(pId, lId, refDocId);
        }

        #endregion

        #endregion
    }

    public class PurchaseOrderDetail : PriceInOperationDetail
    {
        //Ctor
        public PurchaseOrderDetail() : base()
        {
            // Lines start with sign 0 and lotId 1.
            sign = 0;
            lotId = 1;
        }

        #region Methods

        public override bool ItemEvaluate(ItemEvaluateArgs a)
        {
            // When the base evaluation fails, false is returned and no promotion check runs.
            if (!base.ItemEvaluate(a))
                return false;

            // a.Operation may be null, in which case a null date is passed through the
            // null-conditional access.
            CheckForActivePromotion(a.PriceGroup, a.LocationId, a.Operation?.Date);

            return true;
        }

        protected override void ResetPriceIn(Item newItem, ItemEvaluateArgs args)
        {
            // The last-purchase lookup is skipped when UseLastPurchasePriceByDefaultInPurchases is
            // off; the base reset is used instead.
            if (BusinessDomain.AppConfiguration.UseLastPurchasePriceByDefaultInPurchases)
            {
                var lastPurchasePrice = Item.GetLastPurchasePriceDiscountDate(newItem.Id, args.LocationId);

                // Value3 is compared with DateTime.MinValue; only a later value uses the looked-up
                // price and discount.
                if (lastPurchasePrice.Value3 > DateTime.MinValue)
                {
                    // The looked-up price is scaled by measureRatio and divided by currencyRate.
                    // Example: 10 × 12 ÷ 2 gives 60.
                    OriginalPriceInEvaluate(lastPurchasePrice.Value1 * measureRatio / currencyRate, args.Operation, args.CheckForPriceInChange);

                    // Value2 of the lookup is applied as the line's discount.
                    SetDiscount(lastPurchasePrice.Value2);

                    // Returning here skips the base reset, so the base price does not overwrite
                    // the last-purchase price.
                    return;
                }
            }

            // Reached when the setting is off or the lookup's Value3 is DateTime.MinValue.
            base.ResetPriceIn(newItem, args);
        }

        public override void OriginalPriceInEvaluate(double value, Operation operation = null, bool checkForChange = true)
		{
			// The old value is kept so both the follow-up hook and the change test can compare
			// against it.
			var oldOriginalPriceIn = OriginalPriceIn;
			OriginalPriceIn = value;

            // The hook receives the previous original price after the new one is already stored.
            OnAfterPriceInEvaluate(operation, oldOriginalPriceIn);

			// Runs only when checkForChange is true and the two values differ according to
			// Number.IsEqualTo. Setting the same price again does not trigger it.
			if (checkForChange && !Number.IsEqualTo(oldOriginalPriceIn, value))
				CheckForPurchasePriceChange(operation);
        }
        #endregion
    }

}
