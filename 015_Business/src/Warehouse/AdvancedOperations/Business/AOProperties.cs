namespace Warehouse.AdvancedOperations.Business
{
    /// <summary>The keys a booking's stay (BookingDetail) keeps its values under, as the line's properties.</summary>
    public static class AOProperties
    {
        public const string Arrival = PropertyName.DateArrival;
        public const string Departure = PropertyName.DateDeparture;
        /// <summary>The room type (a location tag) of the stay; the price rules of room types read it from a booking's sales.</summary>
        public const string LocationType = "ArrivalClusterId";
        public const string Adults = "Adults";
        public const string Children = "Children";
        /// <summary>The guests (partners) of the stay, one property each.</summary>
        public const string Partners = "Partners";
        public const string RateTypeName = "RateTypeName";
        public const string BookingStatus = "BookingStatus";
        public const string CheckIn = "CheckIn";
        public const string CheckOut = "CheckOut";
        public const string NoShow = "NoShow";
        public const string Cancellation = "Cancellation";
    }
}
