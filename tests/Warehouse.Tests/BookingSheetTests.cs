using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Widgets;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's booking sheet: its rows (a room or a room type with the bookings shown in it), its day
	/// cells that draw the stays of a room type, and the chooser of a booking's rooms.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class BookingSheetTests : DatabaseTests
	{
		static BookingSheetTests ()
		{
			Application.Init ();
		}

		static Type Type (string name) => typeof (BusinessDomain).Assembly.GetType (name);

		static object Row (Location location, long typeId, BookingProfile profile) =>
			Activator.CreateInstance (Type ("LocationRow"), location, typeId, profile);

		static object Call (object target, string method, params object [] args) =>
			target.GetType ().GetMethod (method).Invoke (target, args);

		static LocationsTag Tag (string name)
		{
			var tag = new LocationsTag { Name = name, Code = name };
			tag.CommitChanges ();
			return tag;
		}

		static Location Room (string name, LocationsTag type)
		{
			Location room = new Location { Name = name }.CommitChanges ();
			LocationsTag.AttachToLocation (room.Id, type.Id, TagConnectionType.Location);
			return room;
		}

		/// <summary>Two double rooms and a suite, the profile's two room types, and a booking of the first room from the 10th at 14:00 to the 12th at 12:00.</summary>
		internal static (Location [] rooms, LocationsTag [] types, BookingProfile profile, Booking booking) Hotel ()
		{
			LocationsTag doubles = Tag ("Double"), suites = Tag ("Suite");
			Location [] rooms = { Room ("101", doubles), Room ("102", doubles), Room ("201", suites) };
			var profile = new BookingProfile ();
			profile.LocationTypesSettings.Add (new LocationTypeSettings { TagId = doubles.Id });
			profile.LocationTypesSettings.Add (new LocationTypeSettings { TagId = suites.Id });
			var booking = new Booking ();
			Stay (booking, rooms [0], doubles, 7);
			return (rooms, new [] { doubles, suites }, profile, booking);
		}

		static BookingDetail Stay (Booking booking, Location room, LocationsTag type, long id)
		{
			BookingDetail stay = booking.AddNewAdditionalDetail ();
			stay.DetailId = id;
			stay.LocationId = room.Id;
			stay.LocationTypeId = type.Id;
			stay.Arrival = new DateTime (2026, 3, 10, 14, 0, 0);
			stay.Departure = new DateTime (2026, 3, 12, 12, 0, 0);
			stay.BookingStatus = BookingStatus.Confirmed;
			return stay;
		}

		static readonly Type pageType = Type ("BookingSheetPage");

		static object Field (object page, string name) => pageType.GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (page);

		static void Set (object page, string name, object value) => pageType.GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue (page, value);

		static object Invoke (object page, string name, params object [] args) => pageType.GetMethod (name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke (page, args);

		static void Pump ()
		{
			while (Application.EventsPending ())
				Application.RunIteration ();
		}

		/// <summary>Runs <paramref name="test"/> with <paramref name="config"/> as the booking settings, then puts back those that were there.</summary>
		static void WithBookingSettings (BookingConfiguration config, System.Action test)
		{
			var addins = BusinessDomain.AppConfiguration.Addins;
			addins.TryGetValue (typeof (BookingConfiguration), out IConfigurationAddin before);
			addins [typeof (BookingConfiguration)] = config;
			try {
				test ();
			} finally {
				if (before != null)
					addins [typeof (BookingConfiguration)] = before;
				else
					addins.Remove (typeof (BookingConfiguration));
			}
		}

		/// <summary>
		/// The sheet as its constructor builds it up to its first hidden label (which it skips): its
		/// layout, side panel, grid, date and zoom, for the profile's rooms, shown in a window and
		/// loaded once by its own refresh.
		/// </summary>
		static void InSheet (BookingProfile profile, BookingConfiguration config, Action<object, ListView> test, List<Booking> read = null) => WithBookingSettings (config, () => {
			config.BookingSheetZoom = 7;
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			object page = FormatterServices.GetUninitializedObject (pageType);
			Set (page, "profile", profile);
			page.LoadLocalGlade ("Booking", "mz.glade");
			Invoke (page, "InitializeControllers");
			Invoke (page, "InitializeGrid");
			// what SetupEnableCheckCenterByTime sets before its date panel, which stops at its hidden
			// image names: the refresh's debounce, the date (today half the zoom in) and the zoom
			Set (page, "debounce", new Warehouse.Component.GtkDebounceHelper ((System.Action) Delegate.CreateDelegate (typeof (System.Action), page, "ScheduleRefresh"), 500));
			object date = FormatterServices.GetUninitializedObject (Type ("DateTimePickerBox"));
			date.GetType ().GetField ("selectedDate", BindingFlags.NonPublic | BindingFlags.Instance).SetValue (date, BusinessDomain.Now.AddDays (config.BookingSheetZoom / 2 - 1));
			Set (page, "bookingDatePanel", date);
			var zoom = ((HScale) Field (page, "hscZoom")).Adjustment;
			zoom.Upper = 30;
			zoom.Value = config.BookingSheetZoom;
			Set (page, "lastSelectedArea", read);
			var window = new Window ("sheet") { DefaultWidth = 900, DefaultHeight = 300 };
			window.Add ((Widget) Field (page, "vbxBookingSheetRoot"));
			window.ShowAll ();
			Pump ();
			Invoke (page, "ScheduleRefresh");
			Pump ();
			try {
				test (page, (ListView) Field (page, "bookingList"));
			} finally {
				// the page closes: its refresh ends
				((IDisposable) Field (page, "debounce")).Dispose ();
				Set (page, "debounce", null);
				window.Destroy ();
				Pump ();
				BusinessDomain.LoggedUser = null;
			}
		});

		[Fact]
		public void TheMenusSheetEntryOpensThePageWhichStopsAtItsFirstHiddenLabel ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-sheet-menu");
			Type launcher = Type ("AdvancedOperationsMainMenuLauncher");
			Exception stop = null;
			WithBookingSettings (new BookingConfiguration (), () => stop = Assert.ThrowsAny<Exception> (() => launcher.GetMethod ("OpenPageThirteen", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke (Activator.CreateInstance (launcher, true), new object [] { null, EventArgs.Empty })));
			// its layout loaded and its first labels set, the side panel's check boxes are named by hidden strings
			Assert.Contains ("BookingSheetPage.InitializeControls", stop.InnerException.StackTrace);
			Assert.Contains ("StringResolver", stop.InnerException.StackTrace);
		}

		internal static Booking SavedBooking (BookingProfile profile, Location room, DateTime arrival)
		{
			var booking = new Booking { PartnerId = new Partner { Name = "Guest" }.CommitChanges ().Id };
			booking.AdjustBookingDetails (profile, arrival.Date, new TimeSpan (14, 0, 0), arrival.Date.AddDays (2), new TimeSpan (11, 0, 0), null, 1);
			booking.AdditionalDetails [0].LocationEvaluate (room, profile);
			booking.RateTypeEvaluate (profile, booking.AdditionalDetails [0], "Standard", new Warehouse.Business.Entities.Item { Name = "Night", RetailPrice = 50 }.CommitChanges ().Id);
			booking.Commit (profile);
			return booking;
		}

		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheTypesViewShowsARowPerRoomTypeAndAStayInTheDaysItCovers (string kind) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "advanced-operations-addins"));
			LocationsProperty.Cache.ClearRequest (true);
			var (rooms, types, profile, _) = Hotel ();
			DateTime arrival = BusinessDomain.Now.Date.AddDays (1);
			Booking booking = Booking.GetById (SavedBooking (profile, rooms [0], arrival).Id);
			// (its occupied rooms counted: the free and occupancy counts are formatted by hidden strings)
			var config = new BookingConfiguration { BookingSheetViewType = BookingSheetViewType.LocationTypes, BookingSheetLocationTypeViewType = BookingSheetLocationTypeViewType.Occupied, ShowBookingSheetSummaryTotalLocations = true };
			// the bookings of the days shown, which the page's read (Booking.GetAll) stops at given SQL
			// of another schema's tables before filling
			var read = new List<Booking> { booking };
			InSheet (profile, config, (page, list) => {
				Assert.Same (read, Field (page, "lastSelectedArea"));
				// a row per room type, then the summary rows: a separator and the rooms' total
				object [] rows = list.Model.Cast<object> ().ToArray ();
				Assert.Equal (new [] { "LocationRow", "LocationRow", "NullLocationInfo", "BookingLocation" }, rows.Select (row => row.GetType ().Name));
				Assert.Equal (new [] { "Double", "Suite" }, rows.Take (2).Select (row => ((LocationsTag) Call (row, "GetLocationType")).Name));
				Assert.Equal (3L, Call (rows [3], "GetLocationId"));
				// the type column, then a day column per day of the zoom, today among them
				var days = list.ColumnController.Skip (1).Select (column => column.ListCell).ToArray ();
				Assert.Equal (7, days.Length);
				Assert.All (days, cell => Assert.Equal ("LocationTypeCell", cell.GetType ().Name));
				int first = Array.FindIndex (days, cell => (DateTime) Call (cell, "GetStartTime") == arrival) + 1;

				list.GdkWindow.ProcessUpdates (true);
				Pump ();
				int [] widths = list.GetColumnWidths (list.Allocation.Width, out int [] offsets);
				var drawn = Assert.Single ((Dictionary<long, RectangleI>) Call (rows [0], "GetRectangles"));
				Assert.Equal (booking.AdditionalDetails [0].DetailId, drawn.Key);
				// booked the nights of its two days: drawn from its first day's column into the day it
				// leaves; the days before and after are free, and the suites have none
				Assert.InRange (drawn.Value.X, offsets [first] + 1, offsets [first + 1] - 1);
				Assert.InRange (drawn.Value.Right, offsets [first + 2] + 1, offsets [first + 2] + widths [first + 2] - 1);
				Assert.Empty ((Dictionary<long, RectangleI>) Call (rows [1], "GetRectangles"));
			}, read);
		});

		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheRoomsViewDrawsAStayAcrossTheDaysItCoversOnItsRoomsRow (string kind) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "advanced-operations-addins"));
			LocationsProperty.Cache.ClearRequest (true);
			var (rooms, _, profile, _) = Hotel ();
			DateTime arrival = BusinessDomain.Now.Date.AddDays (1);
			Booking booking = Booking.GetById (SavedBooking (profile, rooms [0], arrival).Id);
			// the icon of a booked stay is named by a hidden string (an exception in a draw ends Gtk#'s
			// program): the test gives the surface that read would fill
			FieldInfo icon = Type ("BookingCellRenderer").GetField ("icon_filled", BindingFlags.NonPublic | BindingFlags.Static);
			icon.SetValue (null, new Cairo.ImageSurface (Cairo.Format.Argb32, 16, 16));
			try {
				InSheet (profile, new BookingConfiguration { BookingSheetViewType = BookingSheetViewType.Locations }, (page, list) => {
					// a day column per day of the zoom, drawn by the rooms view's stays
					var columns = list.ColumnController.ToList ();
					int first = columns.FindIndex (column => column.ListCell.GetType ().Name == "BookingCellRenderer" && (DateTime) Call (column.ListCell, "GetStartTime") == arrival);
					Assert.Equal (7, columns.Count (column => column.ListCell.GetType ().Name == "BookingCellRenderer"));

					list.GdkWindow.ProcessUpdates (true);
					Pump ();
					int [] widths = list.GetColumnWidths (list.Allocation.Width, out int [] offsets);
					object [] rows = list.Model.Cast<object> ().Where (row => row.GetType ().Name == "LocationRow").ToArray ();
					object Of (Location room) => rows.Single (row => ((Location) Call (row, "GetLocation")).Id == room.Id);
					var drawn = Assert.Single ((Dictionary<long, RectangleI>) Call (Of (rooms [0]), "GetRectangles"));
					Assert.Equal (booking.AdditionalDetails [0].DetailId, drawn.Key);
					// arriving at 14:00, drawn from the second half of its day's column, to the first
					// half of the day it leaves at 11:00; the other rooms are free
					Assert.InRange (drawn.Value.X, offsets [first] + widths [first] / 2, offsets [first + 1] - 1);
					Assert.InRange (drawn.Value.Right, offsets [first + 2] + 1, offsets [first + 2] + widths [first + 2] / 2);
					Assert.Empty ((Dictionary<long, RectangleI>) Call (Of (rooms [1]), "GetRectangles"));
					Assert.Empty ((Dictionary<long, RectangleI>) Call (Of (rooms [2]), "GetRectangles"));
				}, new List<Booking> { booking });
			} finally {
				icon.SetValue (null, null);
			}
		});

		[Fact]
		public void DaysMarkedOnAFreeRowStartABookingOnTheBookingPage () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "advanced-operations-addins"));
			var (_, _, profile, _) = Hotel ();
			var config = new BookingConfiguration { BookingSheetViewType = BookingSheetViewType.LocationTypes, BookingSheetLocationTypeViewType = BookingSheetLocationTypeViewType.Occupied };
			InSheet (profile, config, (page, list) => {
				// the press on the suites' row marks its days, the pointer dragged over two of them
				object suites = list.Model [1];
				Call (suites, "SetLayout", new ObjectsContainer<int, int> (2, 3));
				var release = new CellButtonPressEventArgs (new CellPosition (3, 1), null);
				var stop = Assert.ThrowsAny<Exception> (() => Invoke (page, "HandleBookingListButtonRelease", null, release));
				Assert.Null (Call (suites, "GetLayout"));
				// the booking of those days opens on the booking page, which stops at its hidden label
				Assert.Contains ("BookingOperationPage.InitializeControls", stop.InnerException.StackTrace);
				Assert.Contains ("BookingSheetPage.HandleBookingListButtonRelease", stop.InnerException.StackTrace);
			});
		});

		[Fact]
		public void TheRoomsViewListsTheRoomsAndItsTypeFilterKeepsTheCheckedTypesRooms () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "advanced-operations-addins"));
			var (_, types, profile, _) = Hotel ();
			InSheet (profile, new BookingConfiguration { BookingSheetViewType = BookingSheetViewType.Locations }, (page, list) => {
				string [] Shown () => list.Model.Cast<object> ().Select (row => (string) row.GetType ().GetProperty ("Value").GetValue (row)).ToArray ();
				Assert.Equal (new [] { "101", "102", "201" }, Shown ());
				// the name typed in the side panel filters the rooms
				((Entry) Field (page, "txtLocation")).Text = "20";
				Assert.Equal (new [] { "201" }, Shown ());
				((Entry) Field (page, "txtLocation")).Text = string.Empty;

				var panel = (GroupsPanel<GroupBase>) Field (page, "locationTypesPanel");
				void Toggle (int row) => ((CellRendererToggle) panel.GroupsTree.Columns [0].Cells [0]).Activate (null, panel.GroupsTree, row.ToString (), Gdk.Rectangle.Zero, Gdk.Rectangle.Zero, CellRendererState.Selected);
				// the first entry is every type; checking the suites unchecks it
				Toggle (2);
				Assert.Equal (new long [] { types [1].Id }, panel.GetEnabledGroupIds ());
				Assert.Equal (new [] { "201" }, Shown ());
				Toggle (1);
				Assert.Equal (new [] { "101", "102", "201" }, Shown ());
				// the last type unchecked checks every type again
				Toggle (1);
				Toggle (2);
				Assert.Equal (new long [] { -1 }, panel.GetEnabledGroupIds ());
				Assert.Equal (3, Shown ().Length);
			});
		});

		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void RowsKeepTheBookingsOfTheirRoomOrTypeCountTheTypesRoomsAndStoreARoomsStatus (string kind)
		{
			DataProvider provider = ModulesDatabaseCollection.Connect (kind);
			if (provider == null)
				return;
			LocationsProperty.Cache.ClearRequest (true);
			try {
				var (rooms, types, profile, booking) = Hotel ();
				var all = new List<Booking> { booking, new Booking () };
				object [] roomRows = rooms.Select (room => Row (room, profile.GetLocationType (room.Id), profile)).ToArray ();
				object [] typeRows = types.Select (type => Row (null, type.Id, profile)).ToArray ();
				foreach (object row in roomRows.Concat (typeRows))
					Call (row, "AssignBookings", all);

				Assert.Same (booking, Assert.Single ((List<Booking>) Call (roomRows [0], "GetBookings")));
				Assert.Empty ((List<Booking>) Call (roomRows [1], "GetBookings"));
				Assert.Same (booking, Assert.Single ((List<Booking>) Call (typeRows [0], "GetBookings")));
				Assert.Empty ((List<Booking>) Call (typeRows [1], "GetBookings"));
				Assert.Equal (new [] { "Double", "Double", "Suite" }, roomRows.Select (row => ((LocationsTag) Call (row, "GetLocationType")).Name));
				Assert.Equal (new [] { 2L, 1L }, typeRows.Select (row => (long) Call (row, "GetLocationsCount")));

				// The status column's value: kept as the room's property, free when it has none.
				roomRows [1].GetType ().GetProperty ("LocationStatus").SetValue (roomRows [1], 4);
				object again = Row (rooms [1], types [0].Id, profile);
				Assert.Equal (4, again.GetType ().GetProperty ("LocationStatus").GetValue (again));
				Assert.Equal (0, roomRows [0].GetType ().GetProperty ("LocationStatus").GetValue (roomRows [0]));
			} finally {
				ModulesDatabaseCollection.Drop (provider);
			}
		}

		[Fact]
		public void TheLocationChooserGivesABookingsOnlyStayAtOnceAndAsksWhichRoomOfSeveral ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-location-chooser");
			var (rooms, types, profile, booking) = Hotel ();
			var choose = Type ("BookingLocationChooser").GetMethod ("ChooseBookingDetails");
			BookingDetail [] Choose () => (BookingDetail []) choose.Invoke (null, new object [] { booking, null, profile, false, false });

			BookingDetail first = Assert.Single (Choose ());
			Assert.Equal (rooms [0].Id, first.LocationId);

			// With a second room booked the dialog lists both; the one picked is given.
			BookingDetail second = Stay (booking, rooms [2], types [1], 8);
			string [] listed = null;
			ChooseEditTests.AnswerNext (d => {
				ListView grid = ChooseEditTests.Find<ListView> (d, "grid");
				listed = grid.Model.Cast<Location> ().Select (room => room.Name).ToArray ();
				grid.Selection.Clear ();
				grid.Selection.Select (1);
				ChooseEditTests.Find<Button> (d, "btnOK").Click ();
			});
			Assert.Same (second, Assert.Single (Choose ()));
			Assert.Equal (new [] { "101", "201" }, listed);

			ChooseEditTests.AnswerNext (d => d.Respond (ResponseType.Cancel));
			Assert.Empty (Choose ());
		}
	}
}
