using System;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Resv
{
    /// <summary>
    /// One line of a booking: a resource and an item for a time slot, with a quantity and price.
    /// </summary>
    public class BookingLine
    {
        /// <summary>
        /// Minus one marks a line not stored yet, as with the booking header.
        /// </summary>
        private long id = -1;
        /// <summary>
        /// Id of booking line
        /// </summary>
        [DbColumn(DataField.resv_bkl_Id)]
        public long Id { get { return id; } set { id = value; } }

        /// <summary>
        /// Id of booking header
        /// </summary>
        [DbColumn(DataField.resv_bkl_BookingId)]
        public long BookingId { get; set; }

        /// <summary>
        /// Id of resource (court / class / equipment)
        /// </summary>
        [DbColumn(DataField.resv_bkl_ResourceId)]
        public long ResourceId { get; set; }

        /// <summary>
        /// Id of item (could be a service without conditions or subscription)
        /// </summary>
        [DbColumn(DataField.resv_bkl_ItemId)]
        public long ItemId { get; set; }

        /// <summary>
        /// Starting date & time of booking line
        /// </summary>
        [DbColumn(DataField.resv_bkl_StartDate)]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Ending date & time of booking line
        /// </summary>
        [DbColumn(DataField.resv_bkl_EndDate)]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Quantity - usually 1
        /// </summary>
        [DbColumn(DataField.resv_bkl_Qty)]
        public double Qty { get; set; } = 1;
        /// <summary>
        /// Price of the line
        /// </summary>
        [DbColumn(DataField.resv_bkl_Price)]
        public double Price { get; set; }

        /// <summary>
        /// Note for special services
        /// </summary>
        [DbColumn(DataField.resv_bkl_Note, 1000)]
        public string? Note { get; set; }

        /// <summary>
        /// Add or update is chosen by the data provider; the instance is returned for chaining.
        /// </summary>
        public BookingLine CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateResvBookingLine(this);
            return this;
        }

        /// <summary>
        /// All lines of one booking header, loaded lazily.
        /// </summary>
        public static LazyListModel<BookingLine> GetForBooking(long bookingId)
        {
            return BusinessDomain.DataAccessProvider.GetResvBookingLines<BookingLine>(bookingId);
        }

        /// <summary>
        /// Lines of all bookings which overlaps a time window, to show busy resources.
        /// </summary>
        public static LazyListModel<BookingLine> GetInRange(DateTime from, DateTime to)
        {
            // Lines are picked by overlap with the window, so a line that starts before the window
            // or ends after it still counts as busy.
            return BusinessDomain.DataAccessProvider.GetResvBookingLinesInRange<BookingLine>(from, to);
        }

        /// <summary>
        /// Removes every line of the booking at once, for example before its lines are saved again
        /// or the header is deleted.
        /// </summary>
        public static void DeleteForBooking(long bookingId)
        {
            BusinessDomain.DataAccessProvider.DeleteResvBookingLines(bookingId);
        }
    }
}
