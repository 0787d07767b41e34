using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's transformation of operations (OperationPageFactory.OpenOperationPage, as the target
	/// chooser calls it) into the pages it makes, and those pages opened by their editors, over
	/// SQLite and MariaDB, in a main window.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class OperationTransformationTests
	{
		static OperationTransformationTests ()
		{
			Application.Init ();
		}

		static object Factory (string method, params object [] args) =>
			typeof (BusinessDomain).Assembly.GetType ("OperationPageFactory").GetMethod (method).Invoke (null, args);

		static void InMainWindow (System.Action<FrmMain> test)
		{
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			var main = new FrmMain ();
			typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { main });
			try {
				test (main);
			} finally {
				typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { null });
				main.Window.Destroy ();
				BusinessDomain.LoggedUser = null;
			}
		}

		static Sale SavedSale ()
		{
			new Partner { Name = "Client" }.CommitChanges ();
			new Location { Name = "Shop" }.CommitChanges ();
			var apples = new Business.Entities.Item { Code = "A1", Name = "Apples", RetailPrice = 3, Cost = 2 }.CommitChanges ();
			var sale = new Sale { PartnerId = Partner.DefaultId, LocationId = Location.DefaultId };
			SaleDetail line = sale.AddNewDetail ();
			line.ItemEvaluate (apples, sale.GetPriceGroup ());
			line.Quantity = 4;
			sale.Commit ();
			return sale;
		}

		// a sale made a purchase: the purchase page opens with its lines at the items' cost; once saved, the purchase is kept and linked to the sale
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void ASaleTransformedIntoAPurchaseOpensThePurchasePageAndItsSaveLinksTheTwo (string kind) => BusinessServicesTests.Run (kind, provider => InMainWindow (main => {
			Sale sale = SavedSale ();
			Assert.True ((bool) Factory ("CanTransformOperation", sale));

			Assert.True ((bool) Factory ("OpenOperationPage", new Operation [] { sale }, OperationType.Purchase, OperationDetailsType.Source, OperationDetailsType.Source, false, false, false, true));
			var page = Assert.IsType<WbpPurchase> (main.WorkBook.CurrentPage);
			var purchase = (Purchase) page.Operation;
			PurchaseDetail line = purchase.Details.First ();
			Assert.Equal (("Apples", 4.0, 2.0), (line.ItemName, line.Quantity, line.PriceIn));

			page.OnOperationSave (false);
			long purchaseId = provider.ExecuteScalar<long> ("SELECT MAX(Acct) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.Purchase));
			Assert.Equal (4.0, Purchase.GetById (purchaseId).Details.Single ().Quantity);
			Assert.Equal ($"{sale.Id} {(int) OperationType.Sale} {purchaseId} {(int) OperationType.Purchase} 1", string.Join (" ", provider.ExecuteList<long> (
				"SELECT FromOperationID FROM transformations UNION ALL SELECT FromOperationType FROM transformations UNION ALL SELECT ToOperationID FROM transformations " +
				"UNION ALL SELECT ToOperationType FROM transformations UNION ALL SELECT UserID FROM transformations")));
		}));

		// the sale's lines made the products of a production (the chooser's "ingredients operation with all products"): the production page takes them as its products, no material; an operation with no line is not transformed
		[Fact]
		public void TheLinesOfASaleBecomeTheProductsOfAProductionAndAnEmptyOperationIsRefused () => BusinessServicesTests.Run ("SQLite", provider => InMainWindow (main => {
			Sale sale = SavedSale ();
			Assert.True ((bool) Factory ("OpenOperationPage", new Operation [] { sale }, OperationType.Production, OperationDetailsType.Source, OperationDetailsType.Products, false, true, true, true));
			var production = (ComplexProduction) Assert.IsType<WbpProduction> (main.WorkBook.CurrentPage).Operation;
			Assert.Equal (new [] { ("Apples", 4.0) }, production.DetailsProd.Select (d => (d.ItemName, d.Quantity)));
			Assert.DoesNotContain (production.DetailsMat, d => d.ItemId > 0);

			string refusal = null;
			Assert.False (new Sale ().CheckCanTransform (message => refusal = message));
			Assert.Equal ("The operation has no lines to transform.", refusal);
		}));

		// the waste editor (the waste search results' Open) opens a saved waste on the waste page
		[Fact]
		public void ASavedWasteOpensOnTheWastePageFromItsEditor () => BusinessServicesTests.Run ("SQLite", provider => InMainWindow (main => {
			new Location { Name = "Shop" }.CommitChanges ();
			var apples = new Business.Entities.Item { Code = "A1", Name = "Apples", RetailPrice = 3, Cost = 2 }.CommitChanges ();
			var waste = new Waste { LocationId = Location.DefaultId };
			WasteDetail line = waste.AddNewDetail ();
			line.ItemEvaluate (apples);
			line.Quantity = 2;
			waste.Commit ();

			Assert.True (EntityEditor.EditOperation (OperationType.Waste, waste.Id));
			var page = (WbpOperationBase) main.WorkBook.CurrentPage;
			Assert.Equal ("OperationEditPage", page.GetType ().Name);
			Assert.Equal ("Waste " + waste.FormattedOperationNumber, page.PageTitle);
			Assert.Equal (2.0, page.Operation.DetailsBase.First ().Quantity);
		}));
	}
}
