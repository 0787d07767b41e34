using System;
using System.Reflection;
using CheckButton = Gtk.CheckButton;
using Widget = Gtk.Widget;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// An invoice's international copy (025's invoice print options, "English" ticked): the print
	/// preview shows the invoice's international form (015's InternationalInvoiceFormProvider).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class InternationalInvoiceTests
	{
		static InternationalInvoiceTests ()
		{
			Gtk.Application.Init ();
		}

		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheInternationalCopyOfASalesInvoiceIsPreviewedOnItsOwnForm (string kind) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
			sale.Details.Add (new SaleDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
			sale.Commit ();
			Invoice invoice = Invoice.CreateFromSale (sale);
			invoice.LoadOperations (new Operation [] { sale }, true);

			FrmMain main = new FrmMain ();
			typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { main });
			var options = (Widget) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("InvoicePrintOptions"), typeof (Invoice));
			try {
				foreach (string check in new [] { "chkPrintOriginal", "chkPrintCopy", "chkPrintSeparately", "chkPrintInternational" })
					((CheckButton) options.GetType ().GetField (check, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (options)).Active = check == "chkPrintInternational";
				options.GetType ().GetMethod ("PrintInvoice").Invoke (options, new object [] { invoice, (Action) (() => { }), null, null });

				var preview = Assert.IsType<WbpPrintPreview> (main.WorkBook.CurrentPage);
				Warehouse.Component.Printing.PrintPreview pages = ChooseEditTests.Find<Warehouse.Component.Printing.PrintPreview> (preview, "previewControl");
				Assert.Equal ("InternationalInvoice", pages.Document.FormToPrint.FormName);
				Assert.True (invoice.PrintInternational);
				Assert.Equal ("Invoice", Warehouse.Component.ComponentHelper.GetFormXmlRoot (invoice, out _, useCache: false).Attribute ("formName").Value);
			} finally {
				options.Destroy ();
				typeof (PresentationDomain).GetProperty ("MainForm").GetSetMethod (true).Invoke (null, new object [] { null });
				main.Window.Destroy ();
			}
		});
	}
}
