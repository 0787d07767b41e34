using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>025's invoicing dialogs (on InvoiceDialogBase) and the note dialogs, over a SQLite database, answered through their own buttons.</summary>
	[Collection ("ModulesDatabase")]
	public class InvoicingTests
	{
		static InvoicingTests ()
		{
			Application.Init ();
		}

		static readonly Type consumer = typeof (BusinessDomain).Assembly.GetType ("LicenseStatusConsumer");

		static DialogBase Dialog (string type, params object [] args) =>
			(DialogBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (type), args);

		/// <summary>Runs the test with the add-in engine, a logged user and the invoice dialogs' one-time notice taken as shown.</summary>
		static void Run (Action<DataProvider> test) => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			consumer.GetMethod ("SetFeatureFlag17", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke (null, new object [] { true });
			try {
				test (provider);
			} finally {
				BusinessDomain.LoggedUser = null;
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
			}
		});

		static Sale SavedSale ()
		{
			var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
			sale.Details.Add (new SaleDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
			sale.Commit ();
			return sale;
		}

		static void Confirm (Dialog dialog, string number = null)
		{
			if (number != null)
				ChooseEditTests.Find<Entry> (dialog, "txtNumber").Text = number;
			bool answered = false;
			dialog.Response += (o, args) => answered = true;
			ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
			// a dialog that stays open (the saving failed) is closed, so that the test goes on
			if (!answered)
				dialog.Respond (ResponseType.Cancel);
		}

		// invoicing sales: the invoice is issued under the number typed; reprint and the document editor open the saved one again
		[Fact]
		public void AnInvoiceIssuedForASaleIsSavedUnderItsNumberAndReprintedFromTheInvoicePrinter () => Run (provider => {
			Sale sale = SavedSale ();
			string title = null;
			ChooseEditTests.AnswerNext (dialog => { title = dialog.Title; Confirm (dialog, "42"); });
			using (DialogBase dialog = Dialog ("InvoiceDialog", new object [] { new [] { sale } }))
				Assert.Equal (ResponseType.Ok, dialog.Run ());
			Assert.Equal ("preview_invoice.dialog.title", title);
			Invoice invoice = Invoice.GetIssuedForOperation (sale.Id, OperationType.Sale);
			Assert.Equal ((42L, "Tea", 10.0), (invoice.Number, invoice.Details.Single ().ItemName, invoice.Total));

			// reprint: the invoice printer shows the saved invoice in the same dialog, its number no longer editable, and saves nothing again
			bool numberEditable = true;
			ChooseEditTests.AnswerNext (dialog => { numberEditable = ChooseEditTests.Find<Entry> (dialog, "txtNumber").Sensitive; Confirm (dialog); });
			Assert.True (EntityPrinter.PrintOperations (OperationType.Invoice, 42));
			Assert.False (numberEditable);
			Assert.Equal (1L, provider.ExecuteScalar<long> ("SELECT COUNT(*) FROM invoices"));

			// the document editor registered at /Warehouse/Presentation/DocumentEditor opens the invoice of the sale
			ChooseEditTests.AnswerNext (dialog => { title = dialog.Title; dialog.Respond (ResponseType.Cancel); });
			Mono.Addins.AddinManager.GetExtensionObjects<IDocumentEditor> ("/Warehouse/Presentation/DocumentEditor").Single ().EditInvoiceMeta (sale.Id, OperationType.Sale);
			Assert.Equal ("preview_operation.dialog.title", title);
		});

		// an invoice number that is no number, or one an issued invoice has, is refused and the dialog stays open
		[Fact]
		public void AnInvoiceNumberThatIsNoNumberOrIsTakenIsRefused () => Run (provider => {
			Sale first = SavedSale (), second = SavedSale ();
			ChooseEditTests.AnswerNext (dialog => Confirm (dialog, "7"));
			using (DialogBase dialog = Dialog ("InvoiceDialog", new object [] { new [] { first } }))
				dialog.Run ();
			var messages = new List<string> ();
			ChooseEditTests.AnswerNext (dialog => {
				foreach (string number in new [] { "x", "7" }) {
					ChooseEditTests.AnswerNext (error => { messages.Add (error.Title); error.Respond (ResponseType.Ok); });
					ChooseEditTests.Find<Entry> (dialog, "txtNumber").Text = number;
					ChooseEditTests.Find<Button> (dialog, "btnOK").Click ();
				}
				dialog.Respond (ResponseType.Cancel);
			});
			using (DialogBase dialog = Dialog ("InvoiceDialog", new object [] { new [] { second } }))
				Assert.Equal (ResponseType.Cancel, dialog.Run ());
			Assert.Equal (2, messages.Count);
			Assert.Null (Invoice.GetIssuedForOperation (second.Id, OperationType.Sale));
		});

		// several invoices reprinted at once go to the invoices' print dialog with its print options (cancelled there, nothing is printed)
		[Fact]
		public void SeveralInvoicesAreReprintedInTheMultipleInvoicesDialog () => Run (provider => {
			foreach (string number in new [] { "1", "2" }) {
				ChooseEditTests.AnswerNext (dialog => Confirm (dialog, number));
				using (DialogBase dialog = Dialog ("InvoiceDialog", new object [] { new [] { SavedSale () } }))
					dialog.Run ();
			}
			string title = null;
			bool options = false;
			ChooseEditTests.AnswerNext (dialog => {
				title = dialog.Title;
				options = ChooseEditTests.Find<CheckButton> (dialog, "chkCombineItems") != null;
				dialog.Respond (ResponseType.Cancel);
			});
			Assert.False (EntityPrinter.PrintOperations (OperationType.Invoice, 1, 2));
			Assert.Equal (("InvoicesDialogTitle", true), (title, options));
		});

		// the debit note dialog saves the note handed in unsaved (as the debit note page does) with its document
		[Fact]
		public void TheDebitNoteDialogSavesTheNoteWithItsDocument () => Run (provider => {
			var note = new AdvancedOperations.Business.Operations.DebitNote { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id, CommitPriceGroup = PriceGroup.RetailPrice };
			long tea = new Item { Name = "Tea" }.CommitChanges ().Id;
			var purchase = new Purchase ();
			purchase.Details.Add (new PurchaseDetail { ItemId = tea, Quantity = 5, PriceIn = 1 });
			purchase.Commit ();
			note.Details.Add (new AdvancedOperations.Business.Operations.DebitNoteDetail { ItemId = tea, ItemName = "Tea", Quantity = 1, PriceOut = 4 });
			string title = null;
			ChooseEditTests.AnswerNext (dialog => { title = dialog.Title; Confirm (dialog, "5"); });
			using (DialogBase dialog = Dialog ("DebitNoteDialog", note))
				Assert.Equal (ResponseType.Ok, dialog.Run ());
			Assert.Equal ("Print debit note invoice", title);
			Assert.True (note.Id > 0);
			Assert.Equal (note.Id, provider.ExecuteScalar<long> ("SELECT OperationID FROM invoices WHERE InvoiceNumber = 5 AND OperationType = @type", new DbParam ("type", OperationType.DebitNote)));
		});
	
		// reprint of the documents whose printers waited on the invoicing classes: each shows its print dialog for the saved operation (the proforma invoices' dialog stops at its hidden title)
		[Theory]
		[InlineData ("Offer", OperationType.Offer, "Offer")]
		[InlineData ("WarrantyCard", OperationType.WarrantyCard, "WarrantyCard")]
		public void ThePrinterOfTheDocumentShowsItsPrintDialog (string operation, OperationType type, string detail) => Run (provider => {
			string ns = "Warehouse.AdvancedOperations.Business.Operations.";
			var saved = (Operation) Activator.CreateInstance (typeof (AdvancedOperations.Business.Configuration).Assembly.GetType (ns + operation));
			var line = (OperationDetail) Activator.CreateInstance (typeof (AdvancedOperations.Business.Configuration).Assembly.GetType (ns + detail + "Detail"));
			line.ItemId = new Item { Name = "Tea" }.CommitChanges ().Id;
			line.Quantity = 1;
			saved.DetailsBase.GetType ().GetMethod ("Add").Invoke (saved.DetailsBase, new object [] { line });
			saved.Commit ();
			Dialog shown = null;
			ChooseEditTests.AnswerNext (dialog => { shown = dialog; dialog.Respond (ResponseType.Cancel); });
			Assert.True (EntityPrinter.PrintOperations (type, saved.Id));
			Assert.Equal ("dlgPrintMultipleDocuments", shown.Name);
		});
	}
}
