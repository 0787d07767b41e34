using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Presentation.Search;
using Warehouse.Presentation.SetupAssistant;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's booking plan: its start-up launcher, the rooms' buttons and the arranger that places
	/// them, the hotel's setup cards and their locations page.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class BookingPlanPageTests : UnlicensedTests
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

		static BookingPlanPageTests ()
		{
			Application.Init ();
		}

		/// <summary>The plan's entries are kept a while: those of this test's database are dropped with it.</summary>
		public override void Dispose ()
		{
			BookingPlanEntity.Flush ();
			base.Dispose ();
		}

		static object Call (object target, string method, params object [] args) =>
			target.GetType ().GetMethod (method, args.Select (a => a.GetType ()).ToArray ()).Invoke (target, args);

		// the launcher at /Warehouse/Presentation/StartUp puts the configured plan layout profile in use once the workstation is ready
		[Fact]
		public void TheStartupPutsTheConfiguredPlanProfileInUseWhenTheDatabaseIsConnected ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-plan-startup");
			IStartupLauncher startup = AddinManager.GetExtensionObjects<IStartupLauncher> ("/Warehouse/Presentation/StartUp")
				.Single (l => l.GetType ().Name == "BookingPlanStartup");
			startup.Launch (null);
			BookingConfiguration.Addin.BookingPlanLayoutProfile = "Summer";
			try {
				Assert.True (BusinessDomain.OnDatabaseConnected ());
				Assert.Equal ("Summer", BookingPlanEntity.StaticEntity.DatabaseProfile);
			} finally {
				BookingConfiguration.Addin.BookingPlanLayoutProfile = string.Empty;
				BookingPlanEntity.StaticEntity.DatabaseProfile = string.Empty;
			}
		}

		// the main menu's booking plan entry makes the page: its side panel's first tab opens the home plan, whose entry type is hidden (the stop is logged),
		// and the page stops at the hidden texts of its date picker
		[Fact]
		public void TheBookingPlanPageStopsAtTheHomePlansHiddenTypeAndItsDatePickersHiddenText ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-plan-page");
			var failed = new List<Exception> ();
			GLib.UnhandledExceptionHandler caught = args => { failed.Add ((Exception) args.ExceptionObject); args.ExitApplication = false; };
			GLib.ExceptionManager.UnhandledException += caught;
			try {
				// the entry's handler is the launcher's one method that makes the page
				ConstructorInfo page = warehouse.GetType ("BookingPlanPage").GetConstructor (Type.EmptyTypes);
				byte [] makesPage = new byte [] { 0x73 }.Concat (BitConverter.GetBytes (page.MetadataToken)).ToArray ();
				Type launcher = warehouse.GetType ("AdvancedOperationsMainMenuLauncher");
				MethodInfo entry = launcher.GetMethods (BindingFlags.NonPublic | BindingFlags.Instance).Single (m => Contains (m.GetMethodBody ()?.GetILAsByteArray (), makesPage));
				Exception stop = Assert.ThrowsAny<Exception> (() => entry.Invoke (Activator.CreateInstance (launcher, true), new object [] { null, EventArgs.Empty }));
				Assert.Contains ("BookingDateTimePicker..ctor", stop.ToString ());
				Assert.Contains ("LocationArranger.GetOrCreatePlan", Assert.Single (failed).ToString ());
			} finally {
				GLib.ExceptionManager.UnhandledException -= caught;
			}
		}

		// the arranger places free rooms as a near-square grid centred on the point asked, skips rooms already placed, and places none when the grid does not fit the plan
		[Fact]
		public void TheArrangerPlacesTheFreeRoomsInAGridThatFitsThePlan ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-plan-arranger");
			BookingPlanEntity.Flush ();
			Location [] rooms = Enumerable.Range (1, 5).Select (i => new Location { Name = "Room " + i }.CommitChanges ()).ToArray ();
			Type arrangerType = warehouse.GetType ("LocationArranger");
			bool Arrange (BookingPlanEntity plan, IEnumerable<Location> free, HashSet<long> placed) =>
				(bool) arrangerType.GetMethod ("ArrangeLocations", BindingFlags.NonPublic | BindingFlags.Instance, null,
					new [] { typeof (IEnumerable<Location>), typeof (Location), typeof (int), typeof (int), typeof (string), typeof (HashSet<long>) }, null)
				.Invoke (Activator.CreateInstance (arrangerType, plan, null, null), new object [] { free, null, 20, 20, "Location", placed });

			var narrow = new BookingPlanEntity { Width = 400, Height = 2000 };
			Assert.False (Arrange (narrow, rooms, new HashSet<long> ()));
			Assert.Empty (BookingPlanEntity.Get ());

			var placed = new HashSet<long> { rooms [4].Id };
			Assert.True (Arrange (new BookingPlanEntity { Width = 2000, Height = 2000 }, rooms, placed));
			BookingPlanEntity [] boxes = BookingPlanEntity.Get ().OrderBy (e => e.Y).ThenBy (e => e.X).ToArray ();
			Assert.Equal (rooms.Take (4).Select (r => r.Id), boxes.Select (b => b.EntityId));
			// 4 rooms: 2 columns of 100 x 60 boxes, 130 apart, rows 90 apart, the grid held inside the plan's corner
			Assert.Equal (new [] { 30, 160, 30, 160 }, boxes.Select (b => b.X.Value));
			Assert.Equal (new [] { 30, 30, 120, 120 }, boxes.Select (b => b.Y.Value));
			Assert.All (boxes, b => Assert.Equal ("Location", b.Type));
			Assert.False (Arrange (new BookingPlanEntity { Width = 2000, Height = 2000 }, rooms, placed));
		}

		// a hotel is offered the room types card, then the rates card; the room types' locations page (one numbered set of rooms; the subgroups' rows name their types in a hidden tooltip) saves the rooms, their type and its capacity in the booking profile, then stops at the plan's hidden entry type
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheRoomTypesCardsPageSavesTheRoomsAndTheirTypesAndStopsAtThePlansHiddenType (string kind) => BusinessServicesTests.Run (kind, provider => {
			SetupCardBase [] cards = AddinManager.GetExtensionObjects<SetupCardBase> ("/Warehouse/Presentation/Search/SetupCards", false);
			SetupCardBase card = cards.Single (c => c.Id == "SetupLocationsHotel"), rates = cards.Single (c => c.Id == "SetupRatesHotel");
			BusinessType was = BusinessDomain.AppConfiguration.BusinessType;
			try {
				BusinessDomain.AppConfiguration.BusinessType = BusinessType.Restaurant;
				Assert.False (card.IsAvailable ());
				BusinessDomain.AppConfiguration.BusinessType = BusinessType.Hotel;
				Assert.True (card.IsAvailable ());

				var page = (LocationsSetup) card.GetType ().GetMethod ("CreateLocationsSetup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (card, null);
				var widget = (Container) page.GetPageWidget ();
				// one set of rooms: the number of rooms, the name they are numbered under and the adults a room takes
				Descendants (widget).OfType<SpinButton> ().Single (s => s.Adjustment.Upper == 100).Value = 3;
				Descendants (widget).OfType<Entry> ().Single (e => e.Sensitive && !(e is SpinButton)).Text = "Room";
				Descendants (widget).OfType<SpinButton> ().First (s => s.Adjustment.Upper == 20).Value = 3;
				Assert.True (page.Validate ());

				Exception stop = Assert.ThrowsAny<Exception> (() => page.CommitChanges ());
				Assert.Contains ("StringResolver", stop.ToString ());
				Assert.Equal (new [] { "Room 1", "Room 2", "Room 3" }, Location.GetAll ().Where (l => l.ParentId == 1).Select (l => l.Name).OrderBy (n => n));
				LocationTypeSettings type = BookingProfile.GetCurrent ().LocationTypesSettings.Single ();
				Assert.Equal ("Room", LocationsTag.GetById (type.TagId).Name);
				Assert.Equal (3, type.MaxAdults);
				Assert.Equal (Location.GetAll ().Where (l => l.ParentId == 1).Select (l => l.Id).OrderBy (id => id), type.LocationIds.OrderBy (id => id));

				// the rates card follows the room types: offered to a hotel with types and no rates (the profiles are kept a while, so another test's rates are cleared), dismissed once a rate names an item; its action opens the rates dialog
				BookingProfile profile = BookingProfile.GetCurrent ();
				profile.RateTypesSettings.Clear ();
				profile.CommitChanges ();
				Assert.True (rates.IsAvailable ());
				Assert.False (rates.ShouldAutoDismiss ());
				profile.RateTypesSettings.Add (new RateTypeSettings { Name = "Standard", ItemId = new Warehouse.Business.Entities.Item { Name = "Night" }.CommitChanges ().Id });
				profile.CommitChanges ();
				Assert.False (rates.IsAvailable ());
				Assert.True (rates.ShouldAutoDismiss ());
				// its action opens the rates dialog, which stops as it is made at its rates' hidden default names
				Exception ratesStop = Assert.ThrowsAny<Exception> (() => rates.Execute ());
				Assert.Contains ("RateTypesDialog..ctor", ratesStop.ToString ());
				Assert.Contains ("StringResolver", ratesStop.ToString ());
			} finally {
				BusinessDomain.AppConfiguration.BusinessType = was;
			}
		});

		// a room's button shows its type's and action's images in its top row, the stay of the booking that holds it, with the nights so far of the stay's nights, and the free look without one;
		// asked alone, it reads the room's bookings for the day through the booking list's given statement, which stops on this schema
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void ARoomsButtonShowsTheStayThatHoldsItAndIsFreeWithoutOne (string kind) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			try {
				Location room = new Location { Name = "Room 7" }.CommitChanges ();
				object button = Activator.CreateInstance (warehouse.GetType ("LocationBookingButton"), room);
				Label Shown (string slot) => (Label) ((Alignment) button.GetType ().GetField (slot, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (button)).Child;
				MethodInfo update = button.GetType ().GetMethod ("UpdateBooking", new [] { typeof (DateTime), typeof (List<Booking>).MakeByRefType () });

				// the room type's and the action's images go to the top row's corners, above the name
				Widget [] rows = ((Box) ((EventBox) button.GetType ().GetField ("_event_box", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (button)).Child).Children;
				Image entityImage = new Image (), actionImage = new Image ();
				Call (button, "SetEntityImage", entityImage);
				Call (button, "SetActionImage", actionImage);
				Assert.Equal (new [] { rows [0], rows [0] }, new [] { entityImage.Parent.Parent, actionImage.Parent.Parent });

				var booking = new Booking ();
				BookingDetail stay = booking.AddNewAdditionalDetail ();
				stay.LocationId = room.Id;
				stay.Arrival = new DateTime (2026, 3, 1, 10, 0, 0);
				stay.Departure = new DateTime (2026, 3, 4, 10, 0, 0);
				stay.BookingStatus = BookingStatus.CheckedIn;
				var other = new Booking ();
				other.AddNewAdditionalDetail ().LocationId = room.Id + 1;

				update.Invoke (button, new object [] { new DateTime (2026, 3, 2, 12, 0, 0), new List<Booking> { other, booking } });
				Assert.Equal ("2/3", Shown ("_bottom_middle").Text);

				update.Invoke (button, new object [] { new DateTime (2026, 3, 2, 12, 0, 0), new List<Booking> { other } });
				Assert.Null (Shown ("_bottom_middle"));

				// a cancelled stay of the room that arrived earlier is passed over for the stay that holds it
				var cancelled = new Booking ();
				BookingDetail gone = cancelled.AddNewAdditionalDetail ();
				gone.LocationId = room.Id;
				gone.Arrival = new DateTime (2026, 3, 1, 8, 0, 0);
				gone.Departure = new DateTime (2026, 3, 1, 10, 0, 0);
				gone.BookingStatus = BookingStatus.Cancelled;
				update.Invoke (button, new object [] { new DateTime (2026, 3, 2, 12, 0, 0), new List<Booking> { cancelled, booking } });
				Assert.Equal ("2/3", Shown ("_bottom_middle").Text);

				Exception stop = Assert.ThrowsAny<Exception> (() => Call (button, "UpdateBooking", new DateTime (2026, 3, 2, 12, 0, 0)));
				Assert.Contains ("Booking.GetAll", stop.ToString ());
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// the entity menus' registration cards action: offered for a booking, it shows a preview of a card for each guest of its stays
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheRegistrationCardsActionPreviewsACardForEachGuestOfABooking (string kind) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			PropertyInfo mainForm = typeof (PresentationDomain).GetProperty ("MainForm");
			var main = new FrmMain ();
			mainForm.GetSetMethod (true).Invoke (null, new object [] { main });
			try {
				var profile = new BookingProfile { Name = "Hotel" };
				new CompanyRecord { Name = "Hotel Ltd", IsDefault = true }.CommitChanges ();
				Partner guest = new Partner { Name = "Guest", Name2 = "Ann Lee" }.CommitChanges (), friend = new Partner { Name = "Friend", Name2 = "Bo Berg" }.CommitChanges ();
				Location room = new Location { Name = "101" }.CommitChanges ();
				var booking = new Booking { PartnerId = guest.Id };
				booking.AdjustBookingDetails (profile, new DateTime (2026, 3, 10), new TimeSpan (14, 0, 0), new DateTime (2026, 3, 12), new TimeSpan (11, 0, 0), null, 1);
				booking.AdditionalDetails [0].LocationEvaluate (room, profile);
				booking.AdditionalDetails [0].GuestsIds = new [] { guest.Id, friend.Id };
				booking.Commit (profile);

				IEntityMenuAction action = Assert.Single (EntityActionsMenu.CustomActions, a => a.GetType ().Name == "PrintBookingRegistrationCardsAction");
				SourceItemId Operation (OperationType type, long number) => new SourceItemId (DbTable.Operation) { { DataField.OperationType, type }, { DataField.OperationNumber, number } };
				Assert.False (action.AvailableForSelection (new List<SourceItemId> { Operation (OperationType.Sale, booking.Id) }));
				var selection = new List<SourceItemId> { Operation (OperationType.Booking, booking.Id) };
				Assert.True (action.AvailableForSelection (selection));

				Assert.Equal (EntityMenuActionResult.Success, action.Execute (selection, "test"));
				var preview = Assert.IsType<WbpPrintPreview> (main.WorkBook.CurrentPage);
				var cards = (Warehouse.AdvancedOperations.Business.Documents.BookingRegistrationCards) typeof (WbpPrintPreview)
					.GetField ("document", BindingFlags.NonPublic | BindingFlags.Instance).GetValue (preview);
				Assert.Equal (new [] { "Ann Lee", "Bo Berg" }, cards.RegistrationCards.Select (c => c.GuestFirstAndLastNameValue));
			} finally {
				mainForm.GetSetMethod (true).Invoke (null, new object [] { null });
				main.Window.Destroy ();
				BusinessDomain.LoggedUser = null;
			}
		});

		static bool Contains (byte [] code, byte [] part) =>
			code != null && code.Length >= part.Length && Enumerable.Range (0, code.Length - part.Length + 1).Any (i => code.Skip (i).Take (part.Length).SequenceEqual (part));

		static IEnumerable<Widget> Descendants (Widget widget) =>
			new [] { widget }.Concat ((widget as Container)?.Children.SelectMany (Descendants) ?? Enumerable.Empty<Widget> ());
	}
}
