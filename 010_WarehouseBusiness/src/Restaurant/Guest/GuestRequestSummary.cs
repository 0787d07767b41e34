namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>
    /// One request reduced to its id, location and kind, nothing from the payload. The tablet uses this to
    /// skip what is already on screen.
    /// </summary>
    public sealed class GuestRequestSummary
    {
        public long Id { get; set; }
        public long LocationId { get; set; }
        public GuestRequestKind Kind { get; set; }
        public string LocationName { get; set; } = string.Empty;

        /// <summary>
        /// LocationName is not filled here; it stays empty until a caller sets it.
        /// </summary>
        public static GuestRequestSummary From(GuestRequestRow row)
        {
            return new GuestRequestSummary { Id = row.Id, LocationId = row.LocationId, Kind = row.Kind };
        }
    }
}
