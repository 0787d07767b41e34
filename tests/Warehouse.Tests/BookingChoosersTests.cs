using System;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Preview;
using Warehouse.Presentation.Search;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>025's booking choosers, the booking preview and the booking search, on saved bookings.</summary>
	[Collection ("ModulesDatabase")]
	public class BookingChoosersTests
	{
		static BookingChoosersTests ()
		{
			Application.Init ();
		}

		static Type Type (string name) => typeof (BusinessDomain).Assembly.GetType (name);

		static void Pump ()
		{
			while (Application.EventsPending ())
				Application.RunIteration ();
		}

		/// <summary>A guest's booking of a room for two nights, saved.</summary>
		internal static Booking SavedBooking (BookingProfile profile)
		{
			Partner guest = new Partner { Name = "Guest" }.CommitChanges ();
			Location room = new Location { Name = "101" }.CommitChanges ();
			LocationsProperty.Cache.Remove (room.Id);
			Business.Entities.Item rate = new Business.Entities.Item { Name = "Night", RetailPrice = 50 }.CommitChanges ();
			var booking = new Booking { PartnerId = guest.Id };
			booking.AdjustBookingDetails (profile, new DateTime (2026, 3, 10), new TimeSpan (14, 0, 0), new DateTime (2026, 3, 12), new TimeSpan (11, 0, 0), null, 1);
			booking.AdditionalDetails [0].LocationEvaluate (room, profile);
			booking.RateTypeEvaluate (profile, booking.AdditionalDetails [0], "Standard", rate.Id);
			booking.Commit (profile);
			return Booking.GetById (booking.Id);
		}

		// the preview of the focused booking: its nights, one a line, or, once a stay is checked in, its stays with their dates and states
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void ThePreviewShowsTheNightsOfABookingAndTheStaysOfOneCheckedIn (string kind) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			var profile = new BookingProfile { Name = "Hotel" };
			Booking booking = SavedBooking (profile);
			var preview = (PreviewOperation) Activator.CreateInstance (Type ("BookingPreviewOperation"));
			var grid = (ListView) preview.GetType ().GetField ("grid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue (preview);

			preview.LoadOperation (booking);
			Assert.Same (booking.Details, grid.Model);
			Assert.Equal (2, grid.Model.Count);
			Assert.Equal ("Item", grid.ColumnController [0].HeaderText);

			booking.AdditionalDetails [0].CheckIn ();
			booking.Commit (profile);
			booking = Booking.GetById (booking.Id);
			preview.LoadOperation (booking);
			Assert.Same (booking.AdditionalDetails, grid.Model);
			Assert.Equal (1, grid.Model.Count);
			Assert.Equal (new [] { "Check in", "Check out", "Location", "Status" }, grid.ColumnController.Select (c => c.HeaderText));
		});

		// the booking choosers (edit, reprint, invoice from bookings): they read the bookings through 015's given statement, written for another schema's tables, so they stop there
		[Theory]
		[InlineData ("BookingChoice", DocumentChoiceType.Edit)]
		[InlineData ("BookingChooseDialog", DocumentChoiceType.DoNotDisplay)]
		public void TheChoosersStopAtTheBookingsGivenStatement (string chooser, DocumentChoiceType choice) => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			try {
				var dialog = (Choose<Booking>) Activator.CreateInstance (Type (chooser), choice, null, null, null);
				// as the dialog's list is realized, it reads them
				Exception error = Record.Exception (() => dialog.GetType ().GetMethod ("RefreshEntities", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke (dialog, null));
				Assert.Equal ("SqliteException", error.InnerException.GetType ().Name);
				Assert.Contains (chooser + ".GetEntities", error.InnerException.StackTrace);
				dialog.Dispose ();
			} finally {
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		// the booking search of the main menu's edit entry: nothing for an empty term; else it names the properties it looks in by hidden strings, so it stops there
		[Fact]
		public void TheSearchStopsAtItsHiddenPropertyNames () => BusinessServicesTests.Run ("SQLite", provider => {
			var search = (SearchProviderBase) Activator.CreateInstance (Type ("BookingSearchProvider"));
			Assert.Empty (search.Search (" ", 10));
			Exception error = Record.Exception (() => search.Search ("Guest", 10));
			Assert.Contains ("StringResolver", error.StackTrace);
			Assert.Contains ("BookingSearchProvider.Search", error.StackTrace);
		});

		// the entity menus' booking actions, offered for a selection holding a booking: the confirmation of each booking is made for a print preview, whose form names its layout by a hidden string, so the action reports the failure and goes on; the bill's label is a resource string the add-in does not ship, so the menus leave it out
		[Fact]
		public void TheConfirmationOfTheSelectedBookingStopsAtItsFormAndTheBillAtItsLabel () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			Booking booking = SavedBooking (new BookingProfile { Name = "Hotel" });
			var actions = Warehouse.Presentation.EntityActionsMenu.CustomActions.ToList ();
			Warehouse.Presentation.IEntityMenuAction confirmation = actions.Single (a => a.GetType ().Name == "BookingConfirmationMenuAction");
			Warehouse.Presentation.IEntityMenuAction bill = actions.Single (a => a.GetType ().Name == "BookingBillMenuAction");
			SourceItemId Row (OperationType type, long number) => new SourceItemId (DbTable.Operation) { [(DbField) DataField.OperationType] = (int) type, [(DbField) DataField.OperationNumber] = number };
			var selection = new System.Collections.Generic.List<SourceItemId> { Row (OperationType.Sale, 3), Row (OperationType.Booking, booking.Id) };
			Assert.True (confirmation.AvailableForSelection (selection));
			Assert.True (bill.AvailableForSelection (selection));
			Assert.False (confirmation.AvailableForSelection (new System.Collections.Generic.List<SourceItemId> { Row (OperationType.Sale, 3) }));
			Assert.Equal ("MissingManifestResourceException", Record.Exception (() => bill.MenuLabel).GetType ().Name);

			var main = new FrmMain ();
			var mainForm = typeof (PresentationDomain).GetProperty ("MainForm");
			mainForm.GetSetMethod (true).Invoke (null, new object [] { main });
			var shown = new System.Collections.Generic.List<string> ();
			ChooseEditTests.AnswerNext (dialog => { shown.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.Cancel); });
			try {
				Assert.Equal (Warehouse.Presentation.EntityMenuActionResult.Success, confirmation.Execute (selection, "test"));
				Assert.Contains ("There was an error while generating the booking confirmation document", Assert.Single (shown));
				Assert.Equal (0, main.WorkBook.PagesCount);
			} finally {
				mainForm.GetSetMethod (true).Invoke (null, new object [] { null });
				main.Window.Destroy ();
				BusinessDomain.LoggedUser = null;
			}
		});

		// the booking sheet's card of a stay (its dates, state, adults and guests; check-in asked and saved) and its list of several bookings, a button each
		[Fact]
		public void TheCardShowsTheStayAndChecksItInAndTheListHasAButtonForEachBooking () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			var profile = new BookingProfile { Name = "Hotel" };
			Booking booking = SavedBooking (profile);
			BookingDetail stay = booking.AdditionalDetails [0];
			var failed = new System.Collections.Concurrent.ConcurrentQueue<Exception> ();
			GLib.UnhandledExceptionHandler caught = args => { failed.Enqueue ((Exception) args.ExceptionObject); args.ExitApplication = false; };
			GLib.ExceptionManager.UnhandledException += caught;
			var sheet = new VBox ();
			try {
				var card = (Warehouse.Component.CustomToolTip) Activator.CreateInstance (Type ("BookingPreviewTooltip"), sheet);
				card.GetType ().GetMethod ("ShowBooking").Invoke (card, new object [] { booking, stay });
				Assert.StartsWith (BusinessDomain.GetFormattedDate (new DateTime (2026, 3, 10)), ChooseEditTests.Find<Label> (card, "lblArrivalValue").Text);
				Assert.Equal ("Guest", ChooseEditTests.Find<VBox> (card, "vboGuests").Children.OfType<Label> ().Single ().Text);
				Assert.False (ChooseEditTests.Find<Button> (card, "btnCheckOut").Sensitive);

				var asked = new System.Collections.Generic.List<string> ();
				ChooseEditTests.AnswerNext (dialog => { asked.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.Yes); });
				ChooseEditTests.Find<Button> (card, "btnCheckIn").Click ();
				Assert.Contains ("Would you like to process check-in", Assert.Single (asked));
				Assert.Equal (BookingStatus.CheckedIn, Booking.GetById (booking.Id).AdditionalDetails [0].BookingStatus);

				var list = (Warehouse.Component.CustomToolTip) Activator.CreateInstance (Type ("BookingListPreviewTooltip"), sheet);
				var found = new System.Collections.Generic.List<ObjectsContainer<Booking, BookingDetail>> { new ObjectsContainer<Booking, BookingDetail> (booking, stay), new ObjectsContainer<Booking, BookingDetail> (booking, stay) };
				list.GetType ().GetMethod ("ShowBookings").Invoke (list, new object [] { found });
				Assert.Equal (2, ChooseEditTests.Find<Table> (list, "tblMain").Children.OfType<Button> ().Count ());
			} finally {
				GLib.ExceptionManager.UnhandledException -= caught;
				BusinessDomain.LoggedUser = null;
			}
		});
	}
}
