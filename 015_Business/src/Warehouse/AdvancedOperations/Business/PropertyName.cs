namespace Warehouse.AdvancedOperations.Business
{
    /// <summary>The names of the values a booking's sales and their lines keep, and of the changes they tell of.</summary>
    public static class PropertyName
    {
        /// <summary>The stay a sale's line was made for (the key the booking saves it under).</summary>
        public const string SourceDetailId = "ResponsiblePartnershipPricePolicyDetailId";
        /// <summary>The time of day of a sale made for an hour of a stay.</summary>
        public const string SaleTime = "SaleTime";
        /// <summary>The change of a line's price.</summary>
        public const string Price = "PriceOut";
        public const string DetailId = "DetailId";
        public const string DetailDate = "DetailDate";
        public const string DateArrival = "DateArrival";
        public const string DateDeparture = "DateDeparture";
    }
}
