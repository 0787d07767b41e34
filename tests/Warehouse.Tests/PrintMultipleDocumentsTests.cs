using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>Printing several documents at once (PrintMultipleDocuments) through 025's offer receipts dialog, over a SQLite database.</summary>
	[Collection ("ModulesDatabase")]
	public class PrintMultipleDocumentsTests
	{
		static PrintMultipleDocumentsTests ()
		{
			Application.Init ();
		}

		[Fact]
		public void TheOfferReceiptsWhoseFormCannotBeMadeAreReportedAndNothingIsKept () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			// the add-in's settings name their stored keys by hidden strings, so the program leaves them out; the test gives the dialog its defaults
			BusinessDomain.AppConfiguration = new ConfigurationProvider (); // the add-in's settings are read off the program's provider
			var settings = new AdvancedOperations.Business.Configuration ();
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = settings;
			var offer = new Offer { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
			offer.Details.Add (new OfferDetail { ItemId = 1, Quantity = 1, PriceOut = 10 });
			offer.Commit ();
			var messages = new List<string> ();
			long currencyBefore = settings.PrintMultipleOfferReceiptsDefaultCurrencyId;
			try {
				var dialog = (PrintMultipleDocuments) System.Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("PrintMultipleOffersDialog"),
					new object [] { new Business.Documents.Document [] { new OfferReceipt (offer), new OfferReceipt (offer) } });
				using (dialog) {
					Assert.Equal ("Print offer receipts", dialog.DialogControl.Title);
					// the offer receipt's form names its layout by a hidden string: the dialog says so and keeps no choice
					ChooseEditTests.AnswerNext (message => { messages.Add (string.Join (" ", All<Label> (message).Select (l => l.Text))); message.Respond (ResponseType.Ok); });
					Assert.False (dialog.Print (PrintOperationAction.Export));
					Assert.Contains ("An error occured while generating offer receipts", Assert.Single (messages));
					Assert.Equal (currencyBefore, settings.PrintMultipleOfferReceiptsDefaultCurrencyId);
				}
			} finally {
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		// reprint: the printer that 025 registers for the type reads the orders, makes their receipts and shows its print dialog
		[Fact]
		public void TheOperationPrinterOfPurchaseOrdersShowsTheirReceiptsInItsPrintDialog () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			var order = new PurchaseOrder { PartnerId = new Partner { Name = "Supplier" }.CommitChanges ().Id };
			order.Details.Add (new PurchaseOrderDetail { ItemId = 1, Quantity = 2, PriceIn = 3 });
			order.Commit ();
			var titles = new List<string> ();
			try {
				ChooseEditTests.AnswerNext (dialog => { titles.Add (dialog.Title); dialog.Respond (ResponseType.Cancel); });
				Assert.True (Presentation.EntityPrinter.PrintOperations (Data.OperationType.PurchaseOrder, order.Id));
				Assert.Equal ("Print Multiple Purchase Order Receipts", Assert.Single (titles));
				// an order that is not there gives no document, and no dialog
				Assert.False (Presentation.EntityPrinter.PrintOperations (Data.OperationType.PurchaseOrder, order.Id + 100));
				Assert.Single (titles);
			} finally {
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		static IEnumerable<T> All<T> (Widget widget) where T : Widget =>
			(widget is T found ? new [] { found } : new T [0]).Concat ((widget as Container)?.Children.SelectMany (All<T>) ?? new T [0]);
	}
}
