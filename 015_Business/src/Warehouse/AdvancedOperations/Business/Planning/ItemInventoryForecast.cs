/*
 * Carries forecast data for a single item: its identity and promotion status, the quantity on
 * unfinished orders, and three date-keyed series for inventory, sold quantity and sold amount. It
 * has no logic of its own: one caller fills the properties and another reads them. The three
 * series start null, so they must be assigned before any reader indexes or enumerates them.
 */
using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.AdvancedOperations.Business.Planning
{
    /// <summary>
    /// Class containing forecast information about item sales and inventory.
    /// </summary>
    public class ItemInventoryForecast
    {
        private Int64 _itemId = 0;
        private String _itemName = String.Empty;
        /// <summary>
        /// Starts at NotSet until a caller assigns a real status.
        /// </summary>
        private PromotionStatus _promotionStatus = PromotionStatus.NotSet;

        private Double _unfinishedOrdersQuantity = 0;
        /// <summary>
        /// Each series maps a date to a value and stays null until assigned; the setters store the
        /// given dictionary itself, so later changes made by the caller show up here too.
        /// </summary>
        private Dictionary<DateTime, Double> _inventory = null;
        private Dictionary<DateTime, Double> _calculatedSoldQuantity = null;
        private Dictionary<DateTime, Double> _calculatedSoldAmount = null;

        #region Constructors

        public ItemInventoryForecast()
        {

        }

        #endregion

        #region Properties

        public Int64 ItemId
        {
            get { return this._itemId; }
            set { this._itemId = value; }
        }

        public String ItemName
        {
            get { return this._itemName; }
            set { this._itemName = value; }
        }

        public PromotionStatus PromotionStatus
        {
            get { return _promotionStatus; }
            set { _promotionStatus = value; }
        }

        public Double UnfinishedOrdersQuantity
        {
            get { return _unfinishedOrdersQuantity; }
            set { _unfinishedOrdersQuantity = value; }
        }

        public Dictionary<DateTime, Double> Inventory
        {
            get { return _inventory; }
            set { _inventory = value; }
        }

        public Dictionary<DateTime, Double> CalculatedSoldQuantity
        {
            get { return _calculatedSoldQuantity; }
            set { _calculatedSoldQuantity = value; }
        }

        public Dictionary<DateTime, Double> CalculatedSoldAmount
        {
            get { return _calculatedSoldAmount; }
            set { _calculatedSoldAmount = value; }
        }

        #endregion
    }
}
