/*
 * Records how much of one item was sold at one location on one date, as a plain holder whose
 * properties are each tied to a data field through DbColumn.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Planning
{
    /// <summary>
    /// Class which contains sales forecast.
    /// </summary>
    public class SalesDescription
    {
        /// <summary>
        /// Defaults to DateTime.MinValue until a date is assigned.
        /// </summary>
        private DateTime _date = DateTime.MinValue;
        private Int64 _itemId = 0;
        private Int64 _locationId = 0;
        private Double _quantitySold = 0;

        public SalesDescription()
        {

        }

        #region Properties

        [DbColumn(DataField.DateField)]
        public DateTime Date
        {
            get { return this._date; }
            set { this._date = value; }
        }

        [DbColumn(DataField.ItemIdField)]
        public Int64 ItemId
        {
            get { return this._itemId; }
            set { this._itemId = value; }
        }

        [DbColumn(DataField.LocationIdField)]
        public Int64 LocationId
        {
            get { return this._locationId; }
            set { this._locationId = value; }
        }

        /// <summary>
        /// QuantitySold is bound to ItemQuantityPurchasedField rather than to a field named for
        /// sales, so the value read from that column is what fills this property.
        /// </summary>
        [DbColumn(DataField.ItemQuantityPurchasedField)]
        public Double QuantitySold
        {
            get { return this._quantitySold; }
            set { this._quantitySold = value; }
        }

        #endregion
    }
}
