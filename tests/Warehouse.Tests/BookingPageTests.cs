using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Bookings;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>025's booking page (a booking's stays, their dates, locations and states), unlicensed.</summary>
	[Collection ("ModulesDatabase")]
	public class BookingPageTests
	{
		static BookingPageTests ()
		{
			Application.Init ();
		}

		static WbpOperationBase Open (List<string> notices, params object [] args)
		{
			typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetMethod ("SetFeatureFlag19", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke (null, new object [] { false });
			ChooseEditTests.AnswerNext (dialog => { notices.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.Cancel); });
			// a new one as the Bookings start page (WorkBookPage2) names it for the main window to make
			string page = args.Length > 0 ? "BookingPage" : Mono.Addins.AddinManager.GetExtensionObjects<StartupPage> ("/Warehouse/Presentation/WorkBook", false).Single (p => p.Title == "Bookings").ClassName;
			return (WbpOperationBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (page), args);
		}

		// a new booking: its dates typed in the header make its stay, the number of locations its stays; unlicensed it is not saved
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheDatesAndLocationsTypedMakeTheStaysAndUnlicensedNothingIsSaved (string kind) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			new Partner { Name = "Guest" }.CommitChanges ();
			var notices = new List<string> ();
			try {
				var page = Open (notices);
				Assert.Contains ("trial period expired", Assert.Single (notices));
				Assert.Equal ("Bookings arrival", page.PageTitle);
				var grid = ChooseEditTests.Find<ListView> (page, "grid");
				var booking = (Booking) page.Operation;
				Assert.Single (booking.AdditionalDetails);

				ChooseEditTests.Find<Entry> (page, "txtArrivalDate").Text = BusinessDomain.GetFormattedDate (BusinessDomain.Today.AddDays (3));
				ChooseEditTests.Find<ComboBoxEntry> (page, "cbeStay").Entry.Text = "2";
				Assert.Equal (BusinessDomain.Today.AddDays (3), booking.AdditionalDetails [0].ArrivalDate);
				Assert.Equal (BusinessDomain.Today.AddDays (5), booking.AdditionalDetails [0].DepartureDate);
				ChooseEditTests.Find<ComboBoxEntry> (page, "cbeLocations").Entry.Text = "2";
				Assert.Equal (2, grid.Model.Count);

				// a stay with no location is refused; with their locations (the first becomes the booking's), unlicensed, it is not saved
				ChooseEditTests.AnswerNext (dialog => { notices.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.Cancel); });
				ChooseEditTests.Find<Button> (page, "btnSave").Click ();
				Assert.Contains ("Line 2 is not filled correctly", notices [1]);
				Location room = new Location { Name = "101" }.CommitChanges ();
				var setLocation = page.GetType ().GetMethod ("SetLocation", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				Assert.True ((bool) setLocation.Invoke (page, new object [] { new CellPosition (0, 0), room }));
				Assert.True ((bool) setLocation.Invoke (page, new object [] { new CellPosition (0, 1), new Location { Name = "102" }.CommitChanges () }));
				Assert.Equal ((room.Id, "101", "102"), (booking.LocationId, booking.AdditionalDetails [0].LocationName, booking.AdditionalDetails [1].LocationName));
				ChooseEditTests.AnswerNext (dialog => { notices.Add (OperationPageTests.Text (dialog)); dialog.Respond (ResponseType.Cancel); });
				ChooseEditTests.Find<Button> (page, "btnSave").Click ();
				Assert.Contains ("license expired", notices [2]);
				Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.Booking)));
				page.Destroy ();
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// the main menu launcher's entries: new booking makes the page, which stops as it is added at its hidden restriction name; edit bookings and reprint confirmations open the booking choosers, whose read stops at 015's given statement (logged), and cancelled open or print nothing
		[Fact]
		public void TheLaunchersEntriesOpenTheBookingPageAndTheBookingChooser () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner", UserLevel = UserLevel.Owner };
			System.Type launcherType = typeof (BusinessDomain).Assembly.GetType ("AdvancedOperationsMainMenuLauncher");
			var main = new FrmMain ();
			var mainForm = typeof (PresentationDomain).GetProperty ("MainForm");
			mainForm.GetSetMethod (true).Invoke (null, new object [] { main });
			object launcher = System.Activator.CreateInstance (launcherType, true);
			launcherType.GetField ("mainForm", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue (launcher, main);
			void Run (string handler) => launcherType.GetMethod (handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke (launcher, new object [] { null, System.EventArgs.Empty });
			var failed = new System.Collections.Concurrent.ConcurrentQueue<System.Exception> ();
			GLib.UnhandledExceptionHandler caught = args => { failed.Enqueue ((System.Exception) args.ExceptionObject); args.ExitApplication = false; };
			GLib.ExceptionManager.UnhandledException += caught;
			var titles = new List<string> ();
			try {
				typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetMethod ("SetFeatureFlag19", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke (null, new object [] { false });
				ChooseEditTests.AnswerNext (dialog => dialog.Respond (ResponseType.Cancel));
				Assert.Contains ("BookingPage.OnPageAdding", Record.Exception (() => Run ("OpenPageTwelve")).InnerException.StackTrace);
				// the booking plan's start page names its title by a hidden string, so it stops as it is made
				Assert.Contains ("StringResolver", Record.Exception (() => System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("StartupWorkBookPage"), true)).ToString ());
				Assert.Equal (0, main.WorkBook.PagesCount);

				ChooseEditTests.AnswerNext (dialog => { titles.Add (dialog.Title); dialog.Respond (ResponseType.Cancel); });
				Run ("OpenBookings");
				Assert.Equal ("Choose a booking", Assert.Single (titles));
				Assert.Contains ("BookingChooseDialog.GetEntities", Assert.Single (failed).ToString ());
				Assert.Equal (0, main.WorkBook.PagesCount);

				// reprint confirmations: the booking chooser for print, stopped the same way
				ChooseEditTests.AnswerNext (dialog => { titles.Add (dialog.Title); dialog.Respond (ResponseType.Cancel); });
				Run ("PrintBookingConfirmations");
				Assert.Equal ("Booking and guest registration", titles [1]);
				Assert.Contains ("BookingChoice.GetEntities", failed.Last ().ToString ());
				// past the chooser, the registration cards of a booking picked: a card for each guest of each stay
				Booking saved = BookingChoosersTests.SavedBooking (new BookingProfile { Name = "Hotel" });
				System.Type cache = launcherType.GetNestedType ("DelegateCache", System.Reflection.BindingFlags.NonPublic);
				object cards = cache.GetMethod ("CreateBookingRegistrationCards", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
					.Invoke (cache.GetField ("Instance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue (null), new object [] { saved });
				var card = Assert.Single (((Warehouse.AdvancedOperations.Business.Documents.BookingRegistrationCards) cards).RegistrationCards);
				Assert.Equal ("101", card.RoomValue);
			} finally {
				GLib.ExceptionManager.UnhandledException -= caught;
				mainForm.GetSetMethod (true).Invoke (null, new object [] { null });
				main.Window.Destroy ();
				BusinessDomain.LoggedUser = null;
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});
	}
}
