/*
 * Pairs an item id with the quantity of that item on pending purchase orders, as a plain holder
 * whose properties are each tagged with DbColumn to tie them to a named data field.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Planning
{
    /// <summary>
    /// Class containing the quantity of an item on pending purchase orders.
    /// </summary>
    public class PendingPurchaseOrderItem
    {
        private Int64 _itemId = 0;
        private Double _quantity = 0;

        #region Constructors

        public PendingPurchaseOrderItem()
        {

        }

        #endregion

        #region Properties

        [DbColumn(DataField.ItemIdField)]
        public Int64 ItemId
        {
            get { return this._itemId; }
            set { this._itemId = value; }
        }

        /// <summary>
        /// Quantity is a Double, so fractional amounts are kept as they are.
        /// </summary>
        [DbColumn(DataField.ItemQuantityField)]
        public Double Quantity
        {
            get { return this._quantity; }
            set { this._quantity = value; }
        }

        #endregion
    }
}
