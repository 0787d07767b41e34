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
			return (WbpOperationBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("BookingPage"), args);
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
	}
}
