using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Geometry;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;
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
		static (Location [] rooms, LocationsTag [] types, BookingProfile profile, Booking booking) Hotel ()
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

		[Fact]
		public void TheRoomTypesViewDrawsAStayInTheDaysItCoversOnItsTypesRow ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-sheet");
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "registered-dialogs-addins"));
			var (_, types, profile, booking) = Hotel ();

			// The sheet's types view: a row per room type, a day column per slot from the 9th to the 13th.
			var rows = types.Select (type => Row (null, type.Id, profile)).ToArray ();
			foreach (object row in rows)
				Call (row, "AssignBookings", new List<Booking> { booking });
			var columns = new ColumnController { new Column ("Type", "LocationTypeName", 1.0) };
			var day = TimeSpan.FromDays (1);
			for (var date = new DateTime (2026, 3, 9); date < new DateTime (2026, 3, 14); date += day) {
				var cell = (Cell) Activator.CreateInstance (Type ("LocationTypeCell"), date, day, false);
				Call (cell, "SetViewType", BookingSheetLocationTypeViewType.Occupied);
				columns.Add (new Column (date.ToString ("dd"), cell, 1.0));
			}
			var list = new ListView { ColumnController = columns, Model = new BindingListModel<object> (rows) };
			using (var window = new Window ("sheet") { DefaultWidth = 600, DefaultHeight = 120 }) {
				window.Add (list);
				window.ShowAll ();
				while (Application.EventsPending ())
					Application.RunIteration ();
				list.GdkWindow.ProcessUpdates (true);
				while (Application.EventsPending ())
					Application.RunIteration ();

				int [] widths = list.GetColumnWidths (list.Allocation.Width, out int [] offsets);
				var doubles = (Dictionary<long, RectangleI>) Call (rows [0], "GetRectangles");
				var suites = (Dictionary<long, RectangleI>) Call (rows [1], "GetRectangles");
				// Booked on the nights of the 10th and 11th: drawn from the 10th's column to the 12th's
				// (each night from 13:00 into the next day); the 9th and the 12th's night are free.
				RectangleI stay = doubles [7];
				Assert.InRange (stay.X, offsets [2] + 1, offsets [3] - 1);
				Assert.InRange (stay.Right, offsets [4] + 1, offsets [4] + widths [4] - 1);
				Assert.Empty (suites);
			}
		}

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
				roomRows [1].GetType ().GetProperty ("LocationStatus").SetValue (roomRows [1], 3);
				object again = Row (rooms [1], types [0].Id, profile);
				Assert.Equal (3, again.GetType ().GetProperty ("LocationStatus").GetValue (again));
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
