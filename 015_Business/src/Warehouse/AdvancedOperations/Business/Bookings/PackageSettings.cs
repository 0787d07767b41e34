namespace Warehouse.AdvancedOperations.Business.Bookings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;

    /// <summary>
    /// Named bundle of package items priced against a rate.
    /// </summary>
    public class PackageSettings : ICloneable
    {
        private string name;
        private long? rateItemId;
        private bool subtractFromRate;
        private List<PackageItemSettings> items;

        public PackageSettings()
        {
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Id of item that should be used as rate for package when default price per day is used.
        /// </summary>
        public long? RateItemId
        {
            get { return this.rateItemId; }
            set { this.rateItemId = value; }
        }

        /// <summary>
        /// If true then this package is subtracted from total rate price.
        /// If false then this package is added on top of rate price.
        /// </summary>
        public bool SubtractFromRate
        {
            get { return this.subtractFromRate; }
            set { this.subtractFromRate = value; }
        }

        public List<PackageItemSettings> Items
        {
            // Never returns null; a missing list becomes an empty one on first read.
            get { return this.items ?? (this.items = new List<PackageItemSettings>()); }
            set { this.items = value; }
        }

        public object Clone()
        {
            var ret = (PackageSettings)this.MemberwiseClone();
            // Items are cloned one by one so edits to the copy do not touch the original list or
            // its entries.
            ret.items = this.Items.Select(a => (PackageItemSettings)a.Clone())
                .ToList();

            return ret;
        }
    }
}
