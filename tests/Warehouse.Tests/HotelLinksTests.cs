using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Payments;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.Stubs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's hotel links as the program joins them: AddinModule (which the start-up registers) adds
	/// the link set up in the hotel link settings to the payment processors as a hidden record, a
	/// sale's payment is charged to a room through the stand-in hotel systems, the end of the day
	/// sends a location's sales, and the licence limit and the cash receipt importer's rules hold
	/// (no licence here).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class HotelLinksTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static object Settings => warehouse.GetType ("HotelLinkConfiguration").GetProperty ("Addin").GetValue (null);

		static void Set (string name, object value) => Settings.GetType ().GetProperty (name).SetValue (Settings, value);

		static object Call (object target, string method, params object [] args) =>
			target.GetType ().GetMethod (method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Invoke (target, args);

		/// <summary>The hotel link of the type, set up as its settings dialog saves it, as the payments find it.</summary>
		static PaymentProcessorBase JoinLink (string type, string server, int port, long paymentTypeId)
		{
			Set ("Type", Enum.Parse (warehouse.GetType ("Warehouse.AdvancedOperations.HotelLink.HotelLinkType"), type));
			Set ("SendBillsEnabled", true);
			Set ("Server", server);
			Set ("Port", port);
			Set ("AccessSecret", "hotel-key");
			Set ("PaymentTypeIds", new [] { paymentTypeId });
			warehouse.GetType ("AddinModule").GetMethod ("Register").Invoke (null, null);
			BusinessDomain.ReinitializePaymentProcessors ();
			return BusinessDomain.PaymentProcessors.Single ();
		}

		/// <summary>The reservations the link finds, as the reservation dialog's search runs it: code, description and guest.</summary>
		static (string, string, string) [] Search (PaymentProcessorBase link, string text, string searchType) =>
			((Array) Call (link, "SearchReservations", text, Enum.Parse (warehouse.GetType ("Warehouse.AdvancedOperations.HotelLink.HotelReservationSearchType"), searchType)))
				.Cast<object> ().Select (r => ((string) Call (r, "GetCode"), (string) Call (r, "GetDescription"), (string) Call (r, "GetFullName"))).ToArray ();

		static Sale SaleOfTea (long locationId)
		{
			Item tea = new Item { Name = "Tea" }.CommitChanges ();
			var sale = new Sale { LocationId = locationId, UserId = 1, LoggedUserId = 1 };
			sale.Details.Add (new SaleDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 2, PriceOut = 5, VATOut = 1 });
			sale.CommitChanges ();
			return sale;
		}

		public override void Dispose ()
		{
			if (database != null)
				Set ("SendBillsEnabled", false);
			warehouse.GetType ("HotelLinkConfiguration").GetProperty ("LicenseLimitationWarningDisplayed").SetValue (null, false);
			typeof (PaymentProcessor).GetField ("Load", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, null);
			BusinessDomain.ReinitializePaymentProcessors ();
			base.Dispose ();
		}

		[Fact]
		public void ASaleIsChargedToTheRoomFoundOnTheFidelioInterfaceAndItsReceiptIsSentThere ()
		{
			database = PresentationTests.ConnectNewDatabase ("hotel-fidelio");
			using var hotel = new FakeFidelioInterface ();
			hotel.AddReservation ("5001", "101", "Ann Lee");
			hotel.AddReservation ("5002", "102", "Bob Stone");
			PaymentProcessorBase link = JoinLink ("FidelioOperaM87", "127.0.0.1", hotel.Port, 1);
			Assert.Equal ("FidelioOperaPaymentProcessor", link.GetType ().Name);
			Assert.True (PaymentProcessor.GetAll ().Single ().Hidden);

			var room = Search (link, "101", "Room").Single ();
			Assert.Equal (("5001", "Ann Lee"), (room.Item2, room.Item3));
			Assert.Equal ("5002", Search (link, "stone", "Room").Single ().Item2);

			// Behind the licence check: the payment carries the number the link gives it once the
			// cashier picks the reservation, and its saving posts the charge.
			Sale sale = SaleOfTea (1);
			Payment payment = new Payment (sale, PaymentMode.Paid) { TypeId = 1, Quantity = 12, TransactionNumber = "HOTEL:" + room.Item1 + "|0" };
			warehouse.GetType ("HotelLinkConfiguration").GetProperty ("LicenseLimitationWarningDisplayed").SetValue (null, true);
			payment.CommitChanges ();

			Assert.Equal (new [] { ("5001", 12d) }, hotel.Postings.ToArray ());
			Assert.Equal ("PID: 1", Payment.GetForOperation (sale, PaymentMode.Paid).Single ().TransactionNumber);
			Assert.Contains ("Tea", hotel.Receipts.Single ());

			// A sale of a group that the stored map lists with no category is charged all the same.
			ItemsGroup drinks = new ItemsGroup { Code = "7", Name = "Drinks" }.CommitChanges ();
			var args = new object [1];
			var map = (AccountingCategoryItemMap) link.GetType ().GetMethod ("FindAccountingCategory", new [] { typeof (CustomConfig).MakeByRefType () }).Invoke (link, args);
			map.Categories ["7"] = null;
			((CustomConfig) args [0]).SetJsonData (map);
			((CustomConfig) args [0]).CommitChanges ();
			Item juice = new Item { Name = "Juice", GroupId = drinks.Id }.CommitChanges ();
			var drink = new Sale { LocationId = 1, UserId = 1, LoggedUserId = 1 };
			drink.Details.Add (new SaleDetail { ItemId = juice.Id, ItemName = "Juice", Quantity = 1, PriceOut = 3, VATOut = 0 });
			drink.CommitChanges ();
			new Payment (drink, PaymentMode.Paid) { TypeId = 1, Quantity = 3, TransactionNumber = "HOTEL:" + room.Item1 + "|0" }.CommitChanges ();
			Assert.Equal (("5001", 3d), hotel.Postings.Last ());
		}

		[Fact]
		public void WithoutALicenceAPaymentOfTheLinksTypeStopsAtTheLicenceWarningAndReachesNoHotel ()
		{
			database = PresentationTests.ConnectNewDatabase ("hotel-licence");
			using var hotel = new FakeFidelioInterface ();
			hotel.AddReservation ("5001", "101", "Ann Lee");
			JoinLink ("FidelioOperaM87", "127.0.0.1", hotel.Port, 1);
			Sale sale = SaleOfTea (1);

			// The warning's text is a hidden string; once it was shown, payments pass uncharged.
			Assert.ThrowsAny<Exception> (() => new Payment (sale, PaymentMode.Paid) { TypeId = 1, Quantity = 12 }.CommitChanges ());
			warehouse.GetType ("HotelLinkConfiguration").GetProperty ("LicenseLimitationWarningDisplayed").SetValue (null, true);
			new Payment (sale, PaymentMode.Paid) { TypeId = 1, Quantity = 12 }.CommitChanges ();
			new Payment (sale, PaymentMode.Paid) { TypeId = 2, Quantity = 3 }.CommitChanges ();

			Assert.All (Payment.GetForOperation (sale, PaymentMode.Paid), p => Assert.Null (p.TransactionNumber));
			Assert.Empty (hotel.Postings);
		}

		[Fact]
		public void TheProtelLinkChargesAGuestsReservationAndTheEndOfTheDaySendsTheLocationsSales ()
		{
			Gtk.Application.Init ();
			database = PresentationTests.ConnectNewDatabase ("hotel-protel");
			using var hotel = new HotelServiceStub ("hotel-key");
			hotel.AddReservation (7, "R-7", "201", "Ann", "Lee", true);
			hotel.AddReservation (8, "R-8", "202", "Bob", "Lee", false);
			PaymentProcessorBase link = JoinLink ("ProtelApi", hotel.Url, 0, 1);
			Assert.Equal ("ProtelApiHotelLink", link.GetType ().Name);

			Assert.Equal (new [] { ("R-7", "201", "Ann Lee") }, Search (link, "lee", "Guest"));
			Sale sale = SaleOfTea (1);
			var payment = new Payment (sale, PaymentMode.Paid) { TypeId = 1, Quantity = 12, TransactionNumber = "HOTEL:R-7|7" };
			warehouse.GetType ("HotelLinkConfiguration").GetProperty ("LicenseLimitationWarningDisplayed").SetValue (null, true);
			payment.CommitChanges ();
			Assert.Equal (new [] { ("R-7", 12d) }, hotel.Charges.ToArray ());
			Assert.Equal ("REF: 1", Payment.GetForOperation (sale, PaymentMode.Paid).Single ().TransactionNumber);

			// The charge to a reservation that takes none is refused and the payment stays unconfirmed.
			Assert.Equal (PaymentProcessorResult.Cancelled, link.PaymentCommitted (new Payment (sale, PaymentMode.Paid) { Id = 99, TypeId = 1, Quantity = 1, TransactionNumber = "HOTEL:R-8|8" }));

			Location bar = new Location { Name = "Bar" }.CommitChanges ();
			SaleOfTea (bar.Id);
			ICustomEndOfDayAction action = Mono.Addins.AddinManager.GetExtensionObjects<ICustomEndOfDayAction> ("/Warehouse/EndOfDayReport/Custom")
				.Single (a => a.GetType ().Name == "PaymentEndOfDayAction");
			Assert.True (action.Available);
			action.Run (1, progress => { });
			Assert.Equal (new [] { ("/sales", sale.Id, 12d) }, hotel.Sales.ToArray ());
		}

		[Fact]
		public void TheMewsTypeLinkFindsARoomOnTheServiceWhileClockAndCreatoStopAtTheirHiddenNames ()
		{
			database = PresentationTests.ConnectNewDatabase ("hotel-links");
			using var hotel = new HotelServiceStub ("hotel-key");
			hotel.AddReservation (7, "R-7", "201", "Ann", "Lee", true);
			PaymentProcessorBase link = JoinLink ("MewsSystemsConnectorApi", hotel.Url, 0, 1);
			Assert.Equal ("PaymentProcessorProvider2", link.GetType ().Name);
			Assert.Equal (new [] { ("R-7", "201", "Ann Lee") }, Search (link, "201", "Room"));

			// Clock PMS+'s type name is hidden, so the host leaves it out; Creato's address is.
			Assert.DoesNotContain (BusinessDomain.AllPaymentProcessors, p => p.GetType ().Name == "ClockPmsPlusHotelLink");
			Assert.Empty (Search (JoinLink ("CreatoSolutions", hotel.Url, 0, 1), "201", "Room"));
		}

		[Fact]
		public void TheAccountingCategoryMapChosenInTheSetupIsKeptForTheWorkstationAndReadBackByTheLink ()
		{
			Gtk.Application.Init ();
			database = PresentationTests.ConnectNewDatabase ("hotel-categories");
			new ItemsGroup { Code = "7", Name = "Drinks" }.CommitChanges ();
			object link = Activator.CreateInstance (warehouse.GetType ("FidelioOperaPaymentProcessor"), true);
			var args = new object [1];
			var map = (AccountingCategoryItemMap) link.GetType ().GetMethod ("FindAccountingCategory", new [] { typeof (CustomConfig).MakeByRefType () }).Invoke (link, args);
			var categories = (System.Collections.Generic.Dictionary<string, string>) Call (link, "GetErrorMappings");

			// As the setup's button does it: the map's dialog, OK, and the map kept in its record.
			object dialog = Activator.CreateInstance (warehouse.GetType ("EditNewItemGroupToAccountingCategoryMap"), map, categories);
			var groups = (System.Collections.Generic.Dictionary<string, Gtk.ComboBox>) dialog.GetType ().GetField ("groupCategories", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (dialog);
			groups ["7"].SetSelection ("VISA");
			Call (dialog, "btnOK_Clicked", null, EventArgs.Empty);
			var config = (CustomConfig) args [0];
			Assert.True (config.SetJsonData (map));
			config.CommitChanges ();

			map = (AccountingCategoryItemMap) link.GetType ().GetMethod ("FindAccountingCategory", new [] { typeof (CustomConfig).MakeByRefType () }).Invoke (link, args);
			Assert.Equal ("VISA", map.GetUsedAccountingCategory ("7"));
			Assert.True (((CustomConfig) args [0]).Id > 0);
		}

		[Fact]
		public void TheCashReceiptImporterTurnsItselfOffWhenItsFolderIsMissingAndKeepsAReceiptUnlicensed ()
		{
			database = PresentationTests.ConnectNewDatabase ("hotel-receipts");
			Type importer = warehouse.GetType ("CashReceiptImporter");
			string receipts = Path.Combine (folder, "receipts");
			Set ("PrintCashReceiptsEnabled", true);
			Set ("CashReceiptsFolder", receipts);
			importer.GetMethod ("StartWatcher").Invoke (null, new object [] { true });
			Thread.Sleep (500);
			importer.GetMethod ("StopWatcher").Invoke (null, null);
			Assert.False ((bool) Settings.GetType ().GetProperty ("PrintCashReceiptsEnabled").GetValue (Settings));

			Directory.CreateDirectory (receipts);
			string receipt = Path.Combine (receipts, "receipt_1.xml");
			File.WriteAllText (receipt, "<fiscal_receipt version=\"18.8.9.1\" total=\"12\"><item name=\"Tea\" price=\"6\" quantity=\"2\" type=\"sale\" vatGroup=\"1\"/></fiscal_receipt>");
			importer.GetMethod ("StartWatcher").Invoke (null, new object [] { true });
			Thread.Sleep (1500);
			importer.GetMethod ("StopWatcher").Invoke (null, null);
			Assert.True (File.Exists (receipt));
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
