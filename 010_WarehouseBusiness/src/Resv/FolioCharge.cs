using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Resv
{
    /// <summary>
    /// One extra charge on a stay: for anything other than lodging — laundry, restaurant, parking,
    /// a room-service item — all stored on the same booking so the folio settles in a single payment.
    /// </summary>
    public class FolioCharge
    {
        [DbColumn(DataField.ResvFolioChargeId)] public long Id { get => id; set => id = value; }
        [DbColumn(DataField.ResvFolioChargeBookingId)] public long BookingId { get; set; }
        /// <summary>The catalogue item charged (a consumption).</summary>
        [DbColumn(DataField.ResvFolioChargeItemId)] public long ItemId { get; set; }
        /// <summary>
        /// Defaults to one unit, so a charge with only a price set still counts in the folio total
        /// as Qty × Price.
        /// </summary>
        [DbColumn(DataField.ResvFolioChargeQty)] public double Qty { get; set; } = 1;
        [DbColumn(DataField.ResvFolioChargePrice)] public double Price { get; set; }
        [DbColumn(DataField.ResvFolioChargeAt)] public System.DateTime At { get; set; }
        [DbColumn(DataField.ResvFolioChargeUserId)] public long UserId { get; set; }
        [DbColumn(DataField.ResvFolioChargeNote, 255)] public string Note { get; set; }

        /// <summary>
        /// Starts at -1 so a charge not yet stored is told apart from a saved one; the data layer
        /// is expected to fill in the real key on the first commit.
        /// </summary>
        long id = -1;

        /// <summary>
        /// Inserts or updates through one call and returns the same instance, so a caller can
        /// create, commit and keep using the charge in one expression.
        /// </summary>
        public FolioCharge CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateResvFolioCharge(this);
            return this;
        }

        public static LazyListModel<FolioCharge> GetForBooking(long bookingId) =>
            BusinessDomain.DataAccessProvider.GetResvFolioCharges<FolioCharge>(bookingId);

        public static void Delete(long id) => BusinessDomain.DataAccessProvider.DeleteResvFolioCharge(id);
    }
}
