using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's booking operation page (BookingOperationPage): it stops at a hidden label as it is
	/// made, so its static jobs (check-in and check-out of a stay, the invoice of bookings' sales)
	/// are driven through its own code over a saved booking, on SQLite and MariaDB.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class BookingOperationPageTests
	{
		static BookingOperationPageTests ()
		{
			Application.Init ();
		}

		static readonly Type pageType = typeof (BusinessDomain).Assembly.GetType ("BookingOperationPage");

		/// <summary>Calls the page's static method, giving back what it throws.</summary>
		static object Call (string method, params object [] args)
		{
			try {
				return pageType.GetMethod (method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Invoke (null, args);
			} catch (TargetInvocationException ex) {
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
				throw;
			}
		}

		static void Run (string kind, Action<DataProvider> test) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			// the invoice dialog's one-time licence notice taken as told
			typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetMethod ("SetFeatureFlag17", BindingFlags.NonPublic | BindingFlags.Static).Invoke (null, new object [] { true });
			try {
				test (provider);
			} finally {
				BusinessDomain.LoggedUser = null;
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		static readonly BookingProfile profile = new BookingProfile { Name = "Hotel" };

		/// <summary>A booking of two nights in room 101, saved and read again.</summary>
		static Booking SavedBooking ()
		{
			var booking = new Booking { PartnerId = new Partner { Name = "Guest" }.CommitChanges ().Id };
			Location room = new Location { Name = "101" }.CommitChanges ();
			LocationsProperty.Cache.Remove (room.Id);
			DateTime arrival = BusinessDomain.Today.AddDays (1);
			booking.AdjustBookingDetails (profile, arrival, new TimeSpan (14, 0, 0), arrival.AddDays (2), new TimeSpan (11, 0, 0), null, 1);
			BookingDetail stay = booking.AdditionalDetails [0];
			stay.LocationEvaluate (room, profile);
			booking.RateTypeEvaluate (profile, stay, "Standard", new Item { Name = "Night", RetailPrice = 50 }.CommitChanges ().Id);
			booking.Commit (profile);
			return Booking.GetById (booking.Id);
		}

		// the launcher's booking entry and the operation editor of a saved booking make the page, which stops at its arrival label's hidden context; no page is opened
		[Fact]
		public void TheLauncherAndTheBookingEditorMakeThePageWhichStopsAtItsHiddenArrivalLabel () => Run ("SQLite", provider => {
			Booking booking = SavedBooking ();
			var main = new FrmMain ();
			typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { main });
			try {
				Type launcherType = typeof (BusinessDomain).Assembly.GetType ("AdvancedOperationsMainMenuLauncher");
				object launcher = Activator.CreateInstance (launcherType, true);
				launcherType.GetField ("mainForm", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (launcher, main);
				var stop = Assert.IsType<TargetInvocationException> (Record.Exception (() =>
					launcherType.GetMethod ("OpenPageEleven", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (launcher, new object [] { null, EventArgs.Empty })));
				Assert.Contains ("BookingOperationPage.InitializeControls", stop.InnerException.StackTrace);
				Assert.Contains ("StringResolver", stop.InnerException.StackTrace);

				IOperationEditor editor = Mono.Addins.AddinManager.GetExtensionObjects<IOperationEditor> ("/Warehouse/Presentation/OperationEditor")
					.Single (e => e.GetType ().Name == "OperationEditorFactory2");
				Assert.Equal (OperationType.Booking, editor.SupportedType);
				Assert.True (editor.CanEditOperation (booking.Id));
				Exception editStop = Assert.ThrowsAny<Exception> (() => editor.GetEditorPage (booking.Id));
				Assert.Contains ("BookingOperationPage.InitializeControls", editStop.StackTrace);
				Assert.Equal (0, main.WorkBook.PagesCount);
			} finally {
				typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { null });
				main.Window.Destroy ();
			}
		});
		// check-in from the page asks first: declined, the stay stays booked; accepted, it is checked in and saved so; its check-out is refused while its nights are owed and stops at hidden texts, the stay left checked in
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void AStayIsCheckedInFromThePageOnceAcceptedAndItsCheckOutStopsAtItsHiddenQuestion (string kind) => Run (kind, provider => {
			Booking booking = SavedBooking ();
			BookingDetail stay = booking.AdditionalDetails [0];
			var asked = new List<string> ();
			ChooseEditTests.AnswerNext (dialog => { asked.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.No); });
			Assert.False ((bool) Call ("CheckInDetail", booking, stay, profile));
			Assert.Equal (BookingStatus.Booked, stay.BookingStatus);

			ChooseEditTests.AnswerNext (dialog => { asked.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.Yes); });
			Assert.True ((bool) Call ("CheckInDetail", booking, stay, profile));
			Assert.All (asked, text => Assert.Contains ("101", text));
			booking.Commit (profile);
			booking = Booking.GetById (booking.Id);
			Assert.Equal (BookingStatus.CheckedIn, booking.AdditionalDetails [0].BookingStatus);

			// its nights are owed, so its check-out is refused, with a hidden message; the check-out's own question has a hidden title
			Exception refused = Assert.ThrowsAny<Exception> (() => Call ("ValidateCheckOut", booking, booking.AdditionalDetails [0], profile));
			Assert.Contains ("StringResolver", refused.StackTrace);
			Exception stop = Assert.ThrowsAny<Exception> (() => Call ("CheckOutDetail", booking.AdditionalDetails [0], profile));
			Assert.Contains ("BookingOperationPage.CheckOutDetail", stop.StackTrace);
			Assert.Equal (BookingStatus.CheckedIn, booking.AdditionalDetails [0].BookingStatus);
		});

		// invoicing bookings (the launcher's entry hands the bookings chosen): the invoice dialog takes the booking's nights and issues their invoice under the number typed
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheInvoiceOfABookingsNightsIsIssuedFromThePage (string kind) => Run (kind, provider => {
			Booking booking = SavedBooking ();
			int asked = 0;
			Func<ObjectsContainer<IList<Booking>, bool>> bookings = () => { asked++; return new ObjectsContainer<IList<Booking>, bool> (new List<Booking> { booking }, true); };
			ChooseEditTests.AnswerNext (dialog => {
				ChooseEditTests.Find<Entry> (dialog, "txtNumber").Text = "77";
				ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
			});
			Call ("PrintSalesInvoice", bookings);
			Assert.Equal (1, asked);
			Assert.Equal (2, booking.AllSales.Count);
			Invoice invoice = booking.AllSales.Select (sale => Invoice.GetIssuedForOperation (sale.Id, OperationType.Sale)).Single (i => i != null);
			Assert.Equal ((77L, "Night"), (invoice.Number, invoice.Details.First ().ItemName));
		});
		// the page's arrival and departure fields warn of the stays' dates against the profile: a departure before the arrival, no time between, less than a night (an hour, billed by the hour), a new booking arriving before today
		[Fact]
		public void TheStaysDatesAreFoundWrongAgainstTheProfileAsThePageWarnsOfThem () => Run ("SQLite", provider => {
			DateTime today = BusinessDomain.Today;
			BookingEvaluationResult Evaluate (DateTime arrival, DateTime departure, BillingInterval interval = BillingInterval.Daily)
			{
				var booking = new Booking ();
				booking.AdditionalDetails.Add (new BookingDetail { Arrival = arrival, Departure = departure });
				booking.Arrival = arrival;
				return booking.ProfileEvaluate (new BookingProfile { BillingInterval = interval });
			}
			Assert.Equal (BookingEvaluationResult.Ok, Evaluate (today.AddHours (14), today.AddDays (2).AddHours (11)));
			Assert.Equal (BookingEvaluationResult.DepartureBeforeArrival, Evaluate (today.AddDays (2), today.AddDays (1)));
			Assert.Equal (BookingEvaluationResult.ArrivalAfterStay, Evaluate (today.AddDays (1), today.AddDays (1)));
			Assert.Equal (BookingEvaluationResult.PeriodIsOverTheMaximum, Evaluate (today.AddHours (9), today.AddHours (20)));
			Assert.Equal (BookingEvaluationResult.PeriodIsOverTheMaximum, Evaluate (today.AddHours (9), today.AddHours (9.5), BillingInterval.Hourly));
			Assert.Equal (BookingEvaluationResult.Ok, Evaluate (today.AddDays (1).AddHours (9), today.AddDays (1).AddHours (11), BillingInterval.Hourly));
			Assert.Equal (BookingEvaluationResult.ArrivalBeforeCurrentTime, Evaluate (today.AddDays (-1), today.AddDays (1)));
		});
		// the stays' guests chooser (PartnerChooser) lists the partners it is given: New is allowed below the expected count only, and Delete takes a guest off the list, not out of the partners
		[Fact]
		public void TheGuestsChooserAddsUpToItsCountAndRemovesGuestsFromItsListOnly () => Run ("SQLite", provider => {
			Partner first = new Partner { Name = "Ann" }.CommitChanges ();
			Partner second = new Partner { Name = "Bob" }.CommitChanges ();
			Type chooserType = typeof (BusinessDomain).Assembly.GetType ("PartnerChooser");
			Presentation.Dialogs.DialogBase Chooser (params long [] guests) => (Presentation.Dialogs.DialogBase) Activator.CreateInstance (chooserType, guests, (long?) 1, (long?) 1);
			using (var full = Chooser (first.Id, second.Id)) {
				Assert.Equal (2, ChooseEditTests.Find<Warehouse.Component.ListView.ListView> (full.DialogControl, "grid").Model.Count);
				Assert.Equal ("2", ChooseEditTests.Find<Label> (full.DialogControl, "lblRowsValue").Text);
				Assert.False (ChooseEditTests.Find<Button> (full.DialogControl, "btnNew").Sensitive);
			}
			using (var one = Chooser (first.Id)) {
				Dialog dialog = one.DialogControl;
				Assert.True (ChooseEditTests.Find<Button> (dialog, "btnNew").Sensitive);
				ChooseEditTests.AnswerNext (d => d.Respond (ResponseType.Ok));
				ChooseEditTests.Find<Button> (dialog, "btnDelete").Click ();
				Assert.Equal (0, ChooseEditTests.Find<Warehouse.Component.ListView.ListView> (dialog, "grid").Model.Count);
				Assert.Equal ("Ann", Partner.GetById (first.Id).Name);
			}
		});
	}
}
