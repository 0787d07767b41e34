using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Resv
{
    public class Booking
    {
        /// <summary>
        /// Minus one marks a booking that has not been stored yet, so a new instance starts unsaved
        /// until the data provider gives it a real id.
        /// </summary>
        private long id = -1;
        /// <summary>
        /// Id of booking document
        /// </summary>
        [DbColumn(DataField.resv_bk_Id)]
        public long Id { get { return id; } set { id = value; } }


        /// <summary>
        /// Booking number, unique
        /// </summary>
        [DbColumn(DataField.resv_bk_Code, 50)]
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// Id of partner (client)
        /// </summary>
        [DbColumn(DataField.resv_bk_PartnerId)]
        public long PartnerId { get; set; }

        /// <summary>
        /// Kind of booking
        /// </summary>
        [DbColumn(DataField.resv_bk_Kind)]
        public BookingKind Kind { get; set; } = BookingKind.Appointment;

        /// <summary>
        /// Status of booking
        /// </summary>
        [DbColumn(DataField.resv_bk_Status)]
        public BookingStatus Status { get; set; }

        /// <summary>
        /// Starting date & time
        /// </summary>
        [DbColumn(DataField.resv_bk_StartDate)]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Ending date & time
        /// </summary>
        [DbColumn(DataField.resv_bk_EndDate)]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Number of persons
        /// </summary>
        [DbColumn(DataField.resv_bk_Persons)]
        public int Persons { get; set; } = 1;

        /// <summary>
        /// Id of invoice in sale module
        /// </summary>
        [DbColumn(DataField.resv_bk_SaleId)]
        public long? SaleId { get; set; }

        /// <summary>
        /// Paid advance
        /// </summary>
        [DbColumn(DataField.resv_bk_AdvanceAmount)]
        public double AdvanceAmount { get; set; }

        /// <summary>
        /// Optional note
        /// </summary>
        [DbColumn(DataField.resv_bk_Note, 1000)]
        public string? Note { get; set; }

        /// <summary>
        /// Id of the user who created it.
        /// </summary>
        [DbColumn(DataField.resv_bk_UserId)]
        public long UserId { get; set; }

        /// <summary>
        /// Timestamp when created
        /// </summary>
        [DbColumn(DataField.resv_bk_CreatedAt)]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Timestamp when last modified
        /// </summary>
        [DbColumn(DataField.resv_bk_ModifiedAt)]
        public DateTime? ModifiedAt { get; set; }

        /// <summary>
        /// Can modifiy lines
        /// </summary>
        public bool IsEditable
        {
            // Only draft and confirmed bookings take line changes; checked-in, checked-out,
            // cancelled and no-show bookings are closed to editing.
            get
            {
                return Status == BookingStatus.Draft || Status == BookingStatus.Confirmed;
            }
        }

        /// <summary>
        /// Adding or updating is left to the data provider, which decides by Id; the same instance
        /// is returned so calls can be chained.
        /// </summary>
        public Booking CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateResvBooking(this);
            return this;
        }

        /// <summary>
        /// All booking statuses for the dropdown
        /// </summary>
        public static KeyValuePair<int, string>[] GetAllStatuses()
        {
            // The key is the numeric enum value and the text goes through the translator, so the
            // order here is the order shown in the dropdown.
            return new[]
            {
                new KeyValuePair<int, string>((int)BookingStatus.Draft, Translator.GetString("Draft")),
                new KeyValuePair<int, string>((int)BookingStatus.Confirmed, Translator.GetString("Confirmed")),
                new KeyValuePair<int, string>((int)BookingStatus.CheckedIn, Translator.GetString("Checked in")),
                new KeyValuePair<int, string>((int)BookingStatus.Completed, Translator.GetString("Checked out")),
                new KeyValuePair<int, string>((int)BookingStatus.Cancelled, Translator.GetString("Cancelled")),
                new KeyValuePair<int, string>((int)BookingStatus.NoShow, Translator.GetString("No-show")),
            };
        }

        /// <summary>
        /// The range test lives in the data provider; the result is a lazy list, so rows load on
        /// demand.
        /// </summary>
        public static LazyListModel<Booking> GetInRange(DateTime from, DateTime to)
        {
            return BusinessDomain.DataAccessProvider.GetResvBookings<Booking>(from, to);
        }

        /// <summary>
        /// The lookup is done by the data provider; what comes back for an unknown id depends on
        /// it.
        /// </summary>
        public static Booking GetById(long id)
        {
            return BusinessDomain.DataAccessProvider.GetResvBookingById<Booking>(id);
        }

        /// <summary>
        /// Only the header row is removed here; lines are removed by BookingLine.DeleteForBooking.
        /// </summary>
        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.DeleteResvBooking(id);
        }
    }
}
