using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Data.Model;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's sales by business date and number of guests (BusinessDateSalesByPersonsReport, a
	/// Measures report).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class BusinessDateSalesByPersonsReportTests
	{
		// a table's order counts the guests it names, else its table class's capacity; a night order before the business day's start falls on the day before; the report itself stops at the touch-screen settings, which are not loaded
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void AnOrderCountsItsGuestsOnItsBusinessDate (string kind) => BusinessServicesTests.Run (kind, provider => {
			Item soup = new Item { Name = "Soup", RetailPrice = 4 }.CommitChanges ();
			Location terrace = new Location { Name = "Terrace" }.CommitChanges ();
			Location tables = new Location { Name = "Tables of six" }.CommitChanges ();
			new LocationMaxCapacityProperty { LocationId = tables.Id, IntValue = 6 }.CommitChanges ();
			new ClassReferenceProperty { LocationId = terrace.Id, IntValue = tables.Id }.CommitChanges ();
			RestaurantOrder Sell (long location, int? guests, DateTime at)
			{
				var order = new RestaurantOrder { LocationId = location };
				RestaurantOrderDetail line = order.AddNewDetail ();
				line.ItemEvaluate (soup);
				line.Quantity = 1;
				if (guests != null)
					order.SetPropertyValue (RestaurantOrderProperty.NumberOfPersonsKey, guests.Value);
				order.Commit ();
				order.CommitProperties (true, false);
				provider.ExecuteNonQuery ("UPDATE operations SET UserRealTime = @at WHERE OperType = @type AND Acct = @id",
					new DbParam ("at", at), new DbParam ("type", OperationType.RestaurantOrder), new DbParam ("id", order.Id));
				return order;
			}
			Sell (tables.Id, 3, new DateTime (2026, 12, 14, 3, 0, 0));
			Sell (terrace.Id, null, new DateTime (2026, 12, 14, 12, 0, 0));

			var report = (ReportQueryBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("BusinessDateSalesByPersonsReport"));
			DataQueryResult rows = provider.ReportBusinessDateSalesByNumberOfPersons (report.GetDataQuery (), new DateTime (1, 1, 1, 6, 0, 0), 2,
				LocationMaxCapacityProperty.StaticTypeId.ToString (), ClassReferenceProperty.StaticTypeId.ToString ());
			var found = rows.Result.Cast<LazyTableDataRow> ().Select (r => r.ToArray ())
				.Select (r => (Convert.ToDateTime (r [0]).Date, (string) r [1], Convert.ToInt64 (r [2]))).OrderBy (r => r.Item3).ToArray ();
			Assert.Equal (new [] { (new DateTime (2026, 12, 13), "Tables of six", 3L), (new DateTime (2026, 12, 14), "Terrace", 6L) }, found);
			Assert.ThrowsAny<Exception> (() => report.ExecuteReport (report.GetDataQuery ()));
		});
	}
}
