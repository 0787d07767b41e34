/*
 * Describes one item line of a package: item id and display name, quantity with its
 * QuantityMultiplier, price, and how it applies on a booking folio, defaulting to
 * IncludesSelectedDiscount. Setters raise PropertyChanged only when the value actually changes, so
 * bound views refresh on real edits only. ItemEvaluate refills the line from an Item, and Clone
 * makes the shallow copies that PackageSettings.Clone uses for its item list.
 */
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business.Entities;
namespace Warehouse.AdvancedOperations.Business.Bookings
{
    using System;
    using System.ComponentModel;
    using Warehouse.Business.Entities;
    using Warehouse.AdvancedOperations.Business.Operations;
    using Warehouse.Data;

    public class PackageItemSettings : ICloneable, INotifyPropertyChanged
    {
        private long itemId;
        private string itemName;
        private double quantity;
        private QuantityMultiplier quantityMultiplier;
        private double price;
        private BookingFolioItemApplication application = BookingFolioItemApplication.IncludesSelectedDiscount;

        public PackageItemSettings()
        {
        }

        public long ItemId
        {
            get { return this.itemId; }
            set
            {
                if (value == itemId)
                {
                    return;
                }

                itemId = value;
                this.OnPropertyChanged("ItemId");
            }
        }

        /// <summary>
        /// Excluded from JSON, so a deserialized line has no name until ItemEvaluate or this setter
        /// supplies one.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string ItemName
        {
            get { return this.itemName; }
            set
            {
                if (value == itemName)
                {
                    return;
                }

                itemName = value;
                this.OnPropertyChanged("ItemName");
            }
        }

        public double Quantity
        {
            get { return this.quantity; }
            set
            {
                // double.Equals treats NaN as equal to NaN, unlike ==, so assigning NaN twice
                // notifies only once.
                if (value.Equals(quantity))
                {
                    return;
                }

                quantity = value;
                this.OnPropertyChanged("Quantity");
            }
        }

        public QuantityMultiplier QuantityMultiplier
        {
            get { return this.quantityMultiplier; }
            set
            {
                if (value == quantityMultiplier)
                {
                    return;
                }

                quantityMultiplier = value;
                this.OnPropertyChanged("QuantityMultiplier");
            }
        }

        public double Price
        {
            get { return this.price; }
            set
            {
                if (value.Equals(price))
                {
                    return;
                }

                price = value;
                this.OnPropertyChanged("Price");
            }
        }

        public BookingFolioItemApplication Application
        {
            get { return this.application; }
            set
            {
                if (value == application)
                {
                    return;
                }

                application = value;
                this.OnPropertyChanged("Application");
            }
        }

        /// <summary>
        /// Fills settings with default values from given item.
        /// Returns true if item was filled, false if item is null.
        /// </summary>
        public bool ItemEvaluate(Item item)
        {
            // A null item gives ItemId -1, an empty name and price 0, and the method returns
            // false; Quantity is reset to 1 either way, while QuantityMultiplier and Application
            // keep their values.
            ItemId = item?.Id ?? -1;
            ItemName = item?.Name ?? string.Empty;
            Quantity = 1.0;
            Price = item?.RetailPrice ?? 0.0;
            return item != null;
        }

        public object Clone()
        {
            // The PropertyChanged delegate field is copied too, so the clone starts with the
            // original's subscribers.
            var ret = (PackageItemSettings)this.MemberwiseClone();

            return ret;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string name)
        {
            // The null-conditional call skips raising when nothing is subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
