using System;

namespace Warehouse.Business.Contracts
{
    // One priced line of an instalment - the good, how many, at what price, and the rounded line total.
    public sealed class InstalmentLine
    {
        public long GoodId { get; set; }
        public double Quantity { get; set; }
        public double Price { get; set; }
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Rounded to cents, halves away from zero: 3 x 0.125 = 0.375 gives 0.38.
        /// </summary>
        public double Total => Math.Round(Quantity * Price, 2, MidpointRounding.AwayFromZero);
    }
}
