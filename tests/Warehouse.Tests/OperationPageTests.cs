using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>The operation pages (WbpOperationBase of an operation type) through 025's offer page, over a SQLite database, unlicensed.</summary>
	[Collection ("ModulesDatabase")]
	public class OperationPageTests
	{
		static OperationPageTests ()
		{
			Application.Init ();
		}

		internal static string Text (Dialog dialog) => string.Join (" ", All<Label> (dialog).Select (l => l.Text));

		static IEnumerable<T> All<T> (Widget widget) where T : Widget =>
			(widget is T found ? new [] { found } : new T [0]).Concat ((widget as Container)?.Children.SelectMany (All<T>) ?? new T [0]);

		// the offer page wants the limited edition's licence, the proforma invoice page a full one
		[Theory]
		[InlineData ("OfferOperationPage", "Create a new offer", "Offers are not available in this edition", "will not be saved", OperationType.Offer)]
		[InlineData ("PurchaseOrderPage", "Purchase Order", "your license has expired", "your license has expired", OperationType.PurchaseOrder)]
		[InlineData ("PageSix", "Proforma Invoice", "A functionality restriction was applied", "doesn't support creation of proforma invoices", OperationType.ProformaInvoice)]
		[InlineData ("CreditNotePage", "CreditNote Description", "CreditNote.LicenseWarning", "AdvancedOperations.Error.LicenseNotFound", OperationType.CreditNote)]
		[InlineData ("Warehouse.AdvancedOperations.Presentation.Operations.PurchaseReturnPage", "Purchase return (new)", "only 3 documents per day", "The license is invalid", OperationType.PurchaseReturn)]
		public void TheOperationPageTakesTheItemsTypedAsItsLinesAndRefusesToSaveThemUnlicensed (string pageClass, string title, string openNotice, string saveNotice, OperationType type) => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			new Partner { Name = "Client" }.CommitChanges ();
			new Location { Name = "Shop" }.CommitChanges ();
			new Business.Entities.Item { Code = "A1", Name = "Apples", RetailPrice = 2, Cost = 2 }.CommitChanges ();
			var notices = new List<string> ();
			try {
				// unlicensed, opening the page tells that offers are not in this edition (the offer page, and the return pages' trial limit, tell it once a run: an earlier test's page may have told it)
				foreach (string flag in new [] { "SetFeatureFlag12", "SetFeatureFlag05" })
					typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetMethod (flag, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke (null, new object [] { false });
				ChooseEditTests.AnswerNext (dialog => { notices.Add (Text (dialog)); dialog.Respond (ResponseType.Cancel); });
				var page = (WbpOperationBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (pageClass));
				Assert.Contains (openNotice, Assert.Single (notices));
				Assert.Equal (title, page.PageTitle);

				// the item typed by its code takes the first line, at its price, and a new line follows
				var grid = ChooseEditTests.Find<ListView> (page, "grid");
				page.EditGridCell (0, 0);
				grid.EndCellEdit ("A1");
				page.EditGridCell (0, 1);
				grid.EndCellEdit ("3");
				var offer = page.Operation;
				Assert.Equal (2, offer.DetailsBase.Count ());
				OperationDetail line = offer.DetailsBase.First ();
				Assert.Equal (("Apples", 3.0, 6.0), (line.ItemName, line.Quantity, line.Total));

				// saving asks for the licence, so nothing is saved
				ChooseEditTests.AnswerNext (dialog => { notices.Add (Text (dialog)); dialog.Respond (ResponseType.Cancel); });
				ChooseEditTests.Find<Button> (page, "btnSave").Click ();
				Assert.Contains (saveNotice, notices [1]);
				Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations WHERE OperType = @type", new DbParam ("type", type)));
				page.Destroy ();
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// the price change page: a line shows the item's price in the page's price group as the old price and takes the new one typed; the item typed again on another line is refused; unlicensed nothing is saved and the item keeps its price
		[Fact]
		public void ThePriceChangePageTakesTheNewPriceOfAnItemOnceAndRefusesToSaveItUnlicensed () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			new Partner { Name = "Client" }.CommitChanges ();
			new Location { Name = "Shop" }.CommitChanges ();
			var apples = new Business.Entities.Item { Code = "A1", Name = "Apples", RetailPrice = 2, Cost = 1 }.CommitChanges ();
			var notices = new List<string> ();
			System.Action<Dialog> answer = dialog => { notices.Add (Text (dialog)); dialog.Respond (ResponseType.Ok); };
			try {
				ChooseEditTests.AnswerNext (answer);
				var page = (WbpOperationBase) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("PriceChangePage"));
				Assert.Contains ("non-licenced", Assert.Single (notices));
				Assert.Equal ("New Price Change", page.PageTitle);

				var grid = ChooseEditTests.Find<ListView> (page, "grid");
				int oldPrice = grid.ColumnController.Single (c => c.HeaderText.StartsWith ("Old ")).Index;
				int newPrice = grid.ColumnController.Single (c => c.HeaderText.StartsWith ("New ")).Index;
				page.EditGridCell (0, 0);
				grid.EndCellEdit ("A1");
				page.EditGridCell (0, newPrice);
				grid.EndCellEdit ("2.5");
				var change = page.Operation;
				OperationDetail line = change.DetailsBase.First ();
				Assert.Equal (("Apples", 2.5), (line.ItemName, line.PriceOut));
				Assert.Equal (Currency.ToString (2), grid.ColumnController [oldPrice].ListCell.ObjectToString (new CellPosition (oldPrice, 0), line));

				ChooseEditTests.AnswerNext (answer);
				page.EditGridCell (1, 0);
				grid.EndCellEdit ("A1");
				Assert.Contains ("There is already a line for item Apples", notices [1]);
				Assert.Single (change.DetailsBase, d => d.ItemId == apples.Id);

				ChooseEditTests.AnswerNext (answer);
				ChooseEditTests.Find<Button> (page, "btnSave").Click ();
				Assert.Contains ("demo mode", notices.Last ());
				Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations WHERE OperType = @type", new DbParam ("type", OperationType.PriceChange)));
				Assert.Equal (2, Business.Entities.Item.GetById (apples.Id).RetailPrice);
				page.Destroy ();
			} finally {
				BusinessDomain.LoggedUser = null;
			}
		});

		// the return and warranty card pages, opened from the start (StartupPageClass), stop at a hidden string before they make their operation
		[Theory]
		[InlineData ("ReturnPage", OperationType.Return)]
		[InlineData ("WarrantyCardPage", OperationType.WarrantyCard)]
		public void ThePageStopsAtItsHiddenStringAndSavesNothing (string pageClass, OperationType type) => BusinessServicesTests.Run ("SQLite", provider => {
			var error = Assert.Throws<System.Reflection.TargetInvocationException> (() => System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (pageClass)));
			Assert.Contains ("StringResolver", error.InnerException.StackTrace);
			Assert.Equal (0L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM operations WHERE OperType = @type", new DbParam ("type", type)));
		});
	
		// the editor 025 registers for the type; the licence notice of its page is shown once a run: the test takes it as shown
		static void WithEditor (OperationType type, string shownFlag, System.Action<IOperationEditor> test)
		{
			var flag = typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer").GetField (shownFlag, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			object shown = flag.GetValue (null);
			flag.SetValue (null, true);
			try {
				BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
				test (Mono.Addins.AddinManager.GetExtensionObjects<IOperationEditor> ("/Warehouse/Presentation/OperationEditor").Single (e => e.SupportedType == type));
			} finally {
				flag.SetValue (null, shown);
			}
		}

		// the purchase return editor opens a saved purchase return on the purchase return page
		[Fact]
		public void TheRegisteredEditorOpensASavedPurchaseReturnOnItsPage () => BusinessServicesTests.Run ("SQLite", provider => {
			long item = new Business.Entities.Item { Name = "Tea" }.CommitChanges ().Id;
			var purchase = new Purchase ();
			purchase.Details.Add (new PurchaseDetail { ItemId = item, Quantity = 5, PriceIn = 1 });
			purchase.Commit ();
			var supplierReturn = new AdvancedOperations.Business.Operations.PurchaseReturn ();
			supplierReturn.Details.Add (new AdvancedOperations.Business.Operations.PurchaseReturnDetail { ItemId = item, ItemName = "Tea", Quantity = 4, PriceIn = 1 });
			supplierReturn.Commit ();
			WithEditor (OperationType.PurchaseReturn, "_featureFlag05", editor => {
				var page = editor.GetEditorPage (supplierReturn.Id);
				Assert.Equal (("Purchase return " + supplierReturn.FormattedOperationNumber, 4.0), (page.PageTitle, page.Operation.DetailsBase.Single ().Quantity));
				page.Destroy ();
			});
		});

		// a price change saved gives the item its new price; the price change editor opens it on its page
		[Fact]
		public void TheRegisteredEditorOpensASavedPriceChangeOnItsPage () => BusinessServicesTests.Run ("SQLite", provider => {
			var pears = new Business.Entities.Item { Name = "Pears", RetailPrice = 3 }.CommitChanges ();
			var change = new PriceChange ();
			change.Details.Add (new PriceChangeDetail { ItemId = pears.Id, PriceOut = 3.5 });
			change.Commit ();
			Assert.Equal (3.5, Business.Entities.Item.GetById (pears.Id).RetailPrice);
			WithEditor (OperationType.PriceChange, "_featureFlag23", editor => {
				var page = editor.GetEditorPage (change.Id);
				Assert.Equal (("Edit - " + change.FormattedOperationNumber, 3.5), (page.PageTitle, page.Operation.DetailsBase.First ().PriceOut));
				page.Destroy ();
			});
		});

		// the purchase order editor opens a saved order on its page; an order that is not there opens nothing
		[Fact]
		public void TheRegisteredEditorOpensASavedPurchaseOrderOnItsPage () => BusinessServicesTests.Run ("SQLite", provider => {
			var order = new AdvancedOperations.Business.Operations.PurchaseOrder { PartnerId = new Partner { Name = "Supplier" }.CommitChanges ().Id, LocationId = new Location { Name = "Store" }.CommitChanges ().Id };
			order.Details.Add (new AdvancedOperations.Business.Operations.PurchaseOrderDetail { ItemId = 1, Quantity = 2, PriceIn = 3 });
			order.Commit ();
			WithEditor (OperationType.PurchaseOrder, "_featureFlag11", editor => {
				var page = editor.GetEditorPage (order.Id);
				Assert.Equal (order.Id, page.Operation.Id);
				Assert.Equal (("Purchase Order No. " + order.FormattedOperationNumber, 2.0), (page.PageTitle, page.Operation.DetailsBase.Single ().Quantity));
				page.Destroy ();
				Assert.Null (editor.GetEditorPage (order.Id + 100));
			});
		});

		// the warranty card's editor checks a restriction named in the add-in's string resources, which are not shipped: it stops there
		[Fact]
		public void TheWarrantyCardEditorStopsAtItsStringResource ()
		{
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			IOperationEditor editor = Mono.Addins.AddinManager.GetExtensionObjects<IOperationEditor> ("/Warehouse/Presentation/OperationEditor").Single (e => e.GetType ().Name == "DefaultOperationEditor");
			Assert.Equal (OperationType.WarrantyCard, editor.SupportedType);
			Assert.Throws<System.Resources.MissingManifestResourceException> (() => editor.GetEditorPage (1L));
		}

		// the sales order and consignment sale editors ask for their access right under a hidden name, so they open no page
		[Theory]
		[InlineData (OperationType.SalesOrder)]
		[InlineData (OperationType.ConsignmentSale)]
		public void TheRegisteredSalesOrderAndConsignmentSaleEditorsStopAtTheirHiddenAccessName (OperationType type) => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			IOperationEditor editor = Mono.Addins.AddinManager.GetExtensionObjects<IOperationEditor> ("/Warehouse/Presentation/OperationEditor").Single (e => e.SupportedType == type);
			Assert.Contains ("StringResolver", Record.Exception (() => editor.GetEditorPage (1L)).StackTrace);
		});
	}
}
