using System;
using System.Linq;
using System.Reflection;
using Warehouse.AdvancedOperations.Bookings;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>025's booking plan entries (BookingPlanEntity) as the plan's LocationPlanHelper reads them.</summary>
	[Collection ("ModulesDatabase")]
	public class BookingPlanTests : DatabaseTests
	{
		static Location GetLocation (long id)
		{
			return (Location) typeof (BusinessDomain).Assembly.GetType ("LocationPlanHelper")
				.GetMethod ("GetLocation", BindingFlags.Public | BindingFlags.Static).Invoke (null, new object [] { id });
		}

		[Fact]
		public void AGoneLocationLosesOneStaleTabEntryPerCallAndAnExistingOneKeepsItsEntries ()
		{
			database = PresentationTests.ConnectNewDatabase ("booking-plan");
			Location room = new Location { Name = "Room 1" }.CommitChanges ();
			const long gone = 9999;
			new BookingPlanEntity { EntityId = room.Id, Type = "lastEntryActiveTab" }.CommitChanges ();
			new BookingPlanEntity { EntityId = gone, Type = "lastEntryActiveTab" }.CommitChanges ();
			new BookingPlanEntity { EntityId = gone, Type = "lastEntryCloseTab" }.CommitChanges ();
			new BookingPlanEntity { EntityId = gone, Type = "plan" }.CommitChanges ();

			Assert.Equal ("Room 1", GetLocation (room.Id).Name);
			Assert.Single (BookingPlanEntity.Get ().Where (e => e.EntityId == room.Id));

			Assert.Null (GetLocation (gone));
			Assert.Equal (new [] { "lastEntryCloseTab", "plan" }, BookingPlanEntity.Get ().Where (e => e.EntityId == gone).Select (e => e.Type).OrderBy (t => t));
			Assert.Null (GetLocation (gone));
			Assert.Equal (new [] { "plan" }, BookingPlanEntity.Get ().Where (e => e.EntityId == gone).Select (e => e.Type));
		}
	}
}
