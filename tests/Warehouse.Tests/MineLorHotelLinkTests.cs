using System;
using System.Linq;
using System.Reflection;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>025's hotel link to this program's own bookings, joined as the hotel link settings and AddinModule join a link.</summary>
	[Collection ("ModulesDatabase")]
	public class MineLorHotelLinkTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static object Settings => warehouse.GetType ("HotelLinkConfiguration").GetProperty ("Addin").GetValue (null);

		static void Set (string name, object value) => Settings.GetType ().GetProperty (name).SetValue (Settings, value);

		public override void Dispose ()
		{
			if (database != null)
				Set ("SendBillsEnabled", false);
			warehouse.GetType ("HotelLinkConfiguration").GetProperty ("LicenseLimitationWarningDisplayed").SetValue (null, false);
			typeof (PaymentProcessor).GetField ("Load", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, null);
			BusinessDomain.ReinitializePaymentProcessors ();
			base.Dispose ();
		}

		// a payment charged to a booking of this program: its sale becomes the booking's payment; the rooms are looked up through 015's given statement, so the search stops there
		[Fact]
		public void APaymentChargedToABookingMakesItsSaleTheBookingsPayment ()
		{
			database = PresentationTests.ConnectNewDatabase ("hotel-minelor");
			Set ("Type", Enum.Parse (warehouse.GetType ("Warehouse.AdvancedOperations.HotelLink.HotelLinkType"), "MineLor"));
			Set ("SendBillsEnabled", true);
			Set ("PaymentTypeIds", new [] { 1L });
			warehouse.GetType ("AddinModule").GetMethod ("Register").Invoke (null, null);
			BusinessDomain.ReinitializePaymentProcessors ();
			PaymentProcessorBase link = BusinessDomain.PaymentProcessors.Single ();
			Assert.Equal ("MineLorHotelLinkProvider", link.GetType ().Name);

			Booking booking = BookingChoosersTests.SavedBooking (new BookingProfile { Name = "Hotel" });
			Exception error = Record.Exception (() => link.GetType ().GetMethod ("SearchReservations", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke (link, new [] { "101", Enum.Parse (warehouse.GetType ("Warehouse.AdvancedOperations.HotelLink.HotelReservationSearchType"), "Room") }));
			Assert.Equal ("SqliteException", error.InnerException.GetType ().Name);

			Item tea = new Item { Name = "Tea" }.CommitChanges ();
			var sale = new Sale { LocationId = 1, UserId = 1, LoggedUserId = 1 };
			sale.Details.Add (new SaleDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
			sale.CommitChanges ();
			warehouse.GetType ("HotelLinkConfiguration").GetProperty ("LicenseLimitationWarningDisplayed").SetValue (null, true);
			// a reservation that is no booking's number is refused
			Assert.Equal (PaymentProcessorResult.Cancel, link.PaymentCommitted (new Payment (sale, PaymentMode.Paid) { Id = 99, TypeId = 1, Quantity = 1, TransactionNumber = "HOTEL:R-8|101" }));
			Assert.Equal (OperationProperty.ChildOperationType.None, Sale.GetById (sale.Id).ChildOperationType);

			new Payment (sale, PaymentMode.Paid) { TypeId = 1, Quantity = 10, TransactionNumber = "HOTEL:" + booking.Id + "|101" }.CommitChanges ();
			Assert.Equal (OperationProperty.ChildOperationType.BookingPayment, Sale.GetById (sale.Id).ChildOperationType);
		}
	}
}
