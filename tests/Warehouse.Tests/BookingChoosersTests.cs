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
	}
}
