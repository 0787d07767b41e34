using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Reporting;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 015's promotions and price changes reports (the launcher's report entries) over this
	/// schema's operations and their properties, through their own filters.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class PromotionReportsTests
	{
		static object Cell (DataQueryResult result, int row, string column) =>
			result.Result [row] [Array.FindIndex (result.Columns, c => c.Name == column)];

		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void ThePromotionsReportListsTheLinesOfThePromotionsRunningInTheDatesAndNumberChosen (string kind) => BusinessServicesTests.Run (kind, provider => {
			DateTime today = BusinessDomain.Today;
			Item tea = new Item { Name = "Tea", RetailPrice = 4 }.CommitChanges ();
			Item coffee = new Item { Name = "Coffee", RetailPrice = 6 }.CommitChanges ();
			var coming = new Promotion { Start = today.AddDays (1), End = today.AddDays (5) };
			coming.Details.Add (new PromotionDetail { ItemId = tea.Id, PriceOut = 3.5 });
			coming.Commit ();
			var past = new Promotion { Start = today.AddDays (-10), End = today.AddDays (-5) };
			past.Details.Add (new PromotionDetail { ItemId = coffee.Id, PriceOut = 5 });
			past.Commit ();

			var report = new ReportPromotions ();
			((FilterDateRange) report.Filters.Single (f => f.FilteredFields.Contains (DataField.ValueDate))).DateFrom = today;
			DataQueryResult result = report.ExecuteReport (report.GetDataQuery ());
			Assert.Equal (1, result.Result.Count);
			Assert.Equal (("Tea", 3.5), ((string) Cell (result, 0, "ItemName"), Convert.ToDouble (Cell (result, 0, "OperationDetailPriceOut"))));
			Assert.StartsWith (today.AddDays (5).ToString ("yyyy-MM-dd"), Convert.ToString (Cell (result, 0, "ValueDate2")));

			report = new ReportPromotions ();
			((FilterFind) report.Filters.Single (f => f.FilteredFields.Contains (DataField.DocNumber))).Text = past.Id.ToString ();
			result = report.ExecuteReport (report.GetDataQuery ());
			Assert.Equal ("Coffee", Cell (result, 0, "ItemName"));
		});

		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void ThePriceChangesReportListsTheChangesOfThePriceGroupChosenWithTheirPricesBefore (string kind) => BusinessServicesTests.Run (kind, provider => {
			Item tea = new Item { Name = "Tea", RetailPrice = 4, PriceGroup1 = 5 }.CommitChanges ();
			var change = new PriceChange { PriceGroup = PriceGroup.PriceGroup1 };
			change.Details.Add (new PriceChangeDetail { ItemId = tea.Id, PriceOut = 6 });
			change.Commit ();
			var retail = new PriceChange ();
			retail.Details.Add (new PriceChangeDetail { ItemId = tea.Id, PriceOut = 4.5 });
			retail.Commit ();

			var report = new ReportPriceChanges ();
			((FilterChoose) report.Filters.Single (f => f.FilteredFields.Contains (DataField.CurrencyID))).Value = (int) PriceGroup.PriceGroup1;
			DataQueryResult result = report.ExecuteReport (report.GetDataQuery ());
			Assert.Equal (1, result.Result.Count);
			Assert.Equal ((5.0, 6.0), (Convert.ToDouble (Cell (result, 0, "OldPrice")), Convert.ToDouble (Cell (result, 0, "OperationDetailPriceOut"))));
			Assert.Equal (2, report.ExecuteReport (new DataQuery ()).Result.Count);
		});
	}
}
