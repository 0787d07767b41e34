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
	/// 020's items preparation report (OrderReportQuery, a Measures report): the restaurant order
	/// lines with the time the kitchen reached their stage.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class ItemsPreparationReportTests
	{
		// an order line shows when the kitchen made it ready; its stage columns take the kitchen display's names, which are hidden
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void AnOrderLineShowsWhenTheKitchenMadeItReady (string kind) => BusinessServicesTests.Run (kind, provider => {
			var order = new RestaurantOrder ();
			RestaurantOrderDetail line = order.AddNewDetail ();
			line.ItemEvaluate (new Item { Name = "Soup", RetailPrice = 4 }.CommitChanges ());
			line.Quantity = 1;
			order.Commit ();
			var ready = new DateTime (2026, 12, 14, 12, 30, 0);
			provider.ExecuteNonQuery ("INSERT INTO kds_lines (OperType, DetailID, State, ChangedAt) VALUES (@type, @detail, 2, @at)",
				new DbParam ("type", OperationType.RestaurantOrder), new DbParam ("detail", line.DetailId), new DbParam ("at", ready));

			var report = (ReportQueryBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("OrderReportQuery"));
			DataQueryResult rows = provider.ReportItemsPreparation (report.GetDataQuery ());
			object [] row = Assert.Single (rows.Result.Cast<LazyTableDataRow> ()).ToArray ();
			int Column (DataField field) => Array.FindIndex (rows.Columns, c => c.Field?.StrongField == field);
			Assert.Equal ("Soup", row [Column (DataField.ItemName)]);
			Assert.Equal (ready, Convert.ToDateTime (row [Column (DataField.ReadyToServe)]));
			Assert.Null (row [Column (DataField.Served)]);
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "items-preparation-addins"));
			Assert.Contains ("StringDecoder.Decode", Assert.ThrowsAny<Exception> (() => report.ExecuteReport (report.GetDataQuery ())).ToString ());
		});
	}
}
