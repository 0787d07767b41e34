using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Preview;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>025's operation printers (/Warehouse/Presentation/OperationPrinter) and operation previews, over a SQLite database.</summary>
	[Collection ("ModulesDatabase")]
	public class OperationPrintersTests
	{
		static OperationPrintersTests ()
		{
			Application.Init ();
		}

		static IEnumerable<T> All<T> (Widget widget) where T : Widget =>
			(widget is T found ? new [] { found } : new T [0]).Concat ((widget as Container)?.Children.SelectMany (All<T>) ?? new T [0]);

		static Operation Saved (Data.OperationType type, long partnerId)
		{
			Operation operation;
			switch (type) {
			case Data.OperationType.Waste:
				var waste = new Waste { PartnerId = partnerId };
				waste.Details.Add (new WasteDetail { ItemId = 1, Quantity = 2 });
				operation = waste;
				break;
			case Data.OperationType.Purchase:
				var purchase = new Purchase { PartnerId = partnerId };
				purchase.Details.Add (new PurchaseDetail { ItemId = 1, Quantity = 2, PriceIn = 3 });
				operation = purchase;
				break;
			case Data.OperationType.Transfer:
				var transfer = new Transfer { LocationId = new Location { Name = "Shop" }.CommitChanges ().Id, TargetLocationId = new Location { Name = "Store" }.CommitChanges ().Id };
				transfer.Details.Add (new TransferDetail { ItemId = 1, Quantity = 2, PriceIn = 3, PriceOut = 4 });
				operation = transfer;
				break;
			default:
				var sale = new Sale { PartnerId = partnerId };
				sale.Details.Add (new SaleDetail { ItemId = 1, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
				operation = sale;
				break;
			}
			operation.Commit ();
			return operation;
		}

		// reprint: the printer registered for the type reads the operations, makes their documents and shows its print dialog
		[Theory]
		[InlineData (Data.OperationType.Waste, "PrintMultiplePrintLabelTitle")]
		[InlineData (Data.OperationType.SaleReceipt, "Print Sale Receipts")]
		[InlineData (Data.OperationType.Purchase, "Print Purchase Receipts")]
		[InlineData (Data.OperationType.Transfer, "Print Transfer Receipts")]
		public void ThePrinterOfTheTypeShowsTheDocumentsOfItsOperationsInItsPrintDialog (Data.OperationType type, string title) => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			Operation saved = Saved (type, new Partner { Name = "Client" }.CommitChanges ().Id);
			var titles = new List<string> ();
			try {
				ChooseEditTests.AnswerNext (dialog => { titles.Add (dialog.Title); dialog.Respond (ResponseType.Cancel); });
				Assert.True (EntityPrinter.PrintOperations (type, saved.Id));
				Assert.Equal (title, Assert.Single (titles));
				// an operation that is not there gives no document, and no dialog
				Assert.False (EntityPrinter.PrintOperations (type, saved.Id + 100));
				Assert.Single (titles);
			} finally {
				BusinessDomain.LoggedUser = null;
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		// reprint of productions and recipes: their protocols (materials and products at purchase prices) in their print dialogs
		[Fact]
		public void ProductionsAndRecipesArePrintedAsProtocolsOfTheirMaterialsAndProducts () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			long flour = new Business.Entities.Item { Name = "Flour" }.CommitChanges ().Id, bread = new Business.Entities.Item { Name = "Bread" }.CommitChanges ().Id;
			var recipe = new ComplexRecipe ();
			recipe.DetailsMat.Add (new ComplexRecipeDetail { ItemId = flour, Quantity = 2, PriceIn = 1.5 });
			recipe.DetailsProd.Add (new ComplexRecipeDetail { ItemId = bread, Quantity = 1 });
			recipe.CommitChanges ();
			var production = new ComplexProduction ();
			production.AddRecipe (ComplexRecipe.GetById (recipe.Id), PriceGroup.RetailPrice, -1);
			production.DetailsMat [0].PriceIn = 1.5;
			production.Commit ();
			var titles = new List<string> ();
			try {
				ChooseEditTests.AnswerNext (dialog => { titles.Add (dialog.Title); dialog.Respond (ResponseType.Cancel); });
				Assert.True (EntityPrinter.PrintOperations (Data.OperationType.Production, production.Id)); // the ComplexProduction printer names its error title by a hidden string
				ChooseEditTests.AnswerNext (dialog => { titles.Add (dialog.Title); dialog.Respond (ResponseType.Cancel); });
				Assert.True (EntityPrinter.PrintOperations (Data.OperationType.ComplexRecipeMaterial, recipe.Id));
				Assert.Equal (new [] { "Print Production Protocols", "Print Recipe Protocols" }, titles);
				var protocol = new ProductionProtocol (ComplexProduction.GetById (production.Id));
				Assert.Equal (("Flour", 3.0, "Bread"), (protocol.ProtocolDetails.Single ().ItemName, protocol.Total, protocol.ProductDetails.Single ().ItemName));
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// a transfer's receipt is made out to the location the goods entered, with the lines as they left the source
		[Fact]
		public void ATransferReceiptNamesItsTargetLocationAndTheLinesThatLeftTheSource () => BusinessServicesTests.Run ("SQLite", provider => {
			var transfer = (Transfer) Saved (Data.OperationType.Transfer, 0);
			var receipt = new TransferReceipt (Transfer.GetById (transfer.Id));
			Assert.Equal (("Store", 8.0, 4.0), (receipt.RecipientName, receipt.TotalPlusVat, receipt.ReceiptDetails.Single ().Price));
		});

		// the waste preview (WastePreviewOperation.cs) shows a saved waste's lines
		[Fact]
		public void TheWastePreviewShowsTheLinesOfTheWaste () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			try {
				var waste = (Waste) Saved (Data.OperationType.Waste, 0);
				var preview = (PreviewOperation) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("WastePreviewOperation"));
				preview.LoadOperation (Waste.GetById (waste.Id));
				Assert.Equal (1, All<Component.ListView.ListView> (preview).Single ().Model.Count);
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// the invoice's preview shows the purchase it is issued for: its supplier and its lines
		[Fact]
		public void ThePurchasePreviewShowsThePurchaseOfAReceivedInvoice () => BusinessServicesTests.Run ("SQLite", provider => {
			var purchase = new Purchase { PartnerId = new Partner { Name = "Supplier" }.CommitChanges ().Id };
			purchase.Details.Add (new PurchaseDetail { ItemId = new Business.Entities.Item { Name = "Tea" }.CommitChanges ().Id, Quantity = 3, PriceIn = 2 });
			purchase.Commit ();
			var preview = (PreviewOperation) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("PurchasePreviewOperation"));
			preview.LoadOperation (Invoice.CreateFromPurchase (purchase));
			Assert.Contains ("Supplier", All<Label> (preview).Select (l => l.Text));
			Assert.Equal (1, All<Component.ListView.ListView> (preview).Single ().Model.Count);
			preview.LoadOperation (null);
			Assert.DoesNotContain ("Supplier", All<Label> (preview).Select (l => l.Text));
		});
	}
}
