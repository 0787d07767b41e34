/*
 * Holds a quantity for one item, read from the ItemId and Quantity columns, which callers can
 * raise, lower or copy.
 */
namespace Warehouse.AdvancedOperations.Business.Planning
{
    using Warehouse.Data;
    using System;

    public class InventoryDescription : ICloneable
    {
        private long itemId;

        private double quantity;

        public InventoryDescription()
        {
        }

        [DbColumn(DataField.ItemId)]
        public long ItemId
        {
            get
            {
                return this.itemId;
            }
            set
            {
                this.itemId = value;
            }
        }

        [DbColumn(DataField.Quantity)]
        public double Quantity
        {
            get
            {
                return this.quantity;
            }
            set
            {
                this.quantity = value;
            }
        }

        public void DecreaseQuantity(double value)
        {
            // No bound is kept: taking 5 from 3 leaves -2.
            this.Quantity -= value;
        }

        public void IncreaseQuantity(double value)
        {
            this.Quantity += value;
        }

        public object Clone()
        {
            // A shallow copy; both fields are value types, so changing the copy's quantity leaves
            // the original unchanged.
            return this.MemberwiseClone();
        }
    }
}
