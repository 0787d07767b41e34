using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common.Exchange;
using Warehouse.Sync.Common.RsGe;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>
	/// The RS.GE waybill of a document (NewWaybillDialog, opened by the form exporter at
	/// /Warehouse/Component/DocumentExchange, and the
	/// payment dialog's check box at /Warehouse/Presentation/PaymentWidget, and for an issued invoice by the invoice exporter at
	/// /Warehouse/Component/InvoiceExchange), on SQLite, under Xvfb.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class RsGeWaybillDialogTests : IDisposable
	{
		static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;
		readonly string database;

		static RsGeWaybillDialogTests ()
		{
			Application.Init ();
		}

		public RsGeWaybillDialogTests ()
		{
			database = PresentationTests.ConnectNewDatabase ("rsge-waybill");
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
		}

		public void Dispose () => DatabaseTests.Leave (database);

		static T Field<T> (object dialog, string name) =>
			(T) dialog.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue (dialog);

		static DialogBase Open (Receipt receipt)
		{
			var document = (SharedDocumentDescription) warehouse.GetType ("SharedDocumentExchange2").GetMethod ("DescribeDocument").Invoke (null, new object [] { receipt });
			return (DialogBase) Activator.CreateInstance (warehouse.GetType ("NewWaybillDialog"), document);
		}

		[Fact]
		public void ATransfersWaybillGoesFromOneLocationsAddressToTheOthersAndItsLoadAndSendStopAtTheirProgressWindowsHiddenTitles ()
		{
			Assert.Contains (Mono.Addins.AddinManager.GetExtensionObjects<IDocumentExporter> ("/Warehouse/Component/DocumentExchange"), e => e.GetType ().Name == "FormExchangeProvider");
			Assert.Contains (Mono.Addins.AddinManager.GetExtensionObjects<Warehouse.Presentation.IPaymentWidget> ("/Warehouse/Presentation/PaymentWidget"), w => w.GetType ().Name == "PaymentSendWidget");

			CompanyRecord company = CompanyRecord.Default;
			(company.Name, company.Bulstat, company.Address) = ("Trade Ltd", "204567890", "1 Main St");
			company.CommitChanges ();
			Location store = new Location { Code = "S", Name = "Store" }.CommitChanges ();
			Location shop = new Location { Code = "H", Name = "Shop" }.CommitChanges ();
			new LocationAddressProperty { LocationId = shop.Id, StringValue = "5 Market Sq" }.CommitChanges ();
			Item soap = new Item { Code = "A-1", Name = "Soap" }.CommitChanges ();
			var transfer = new Transfer { LocationId = store.Id, TargetLocationId = shop.Id };
			transfer.Details.Add (new TransferDetail { ItemId = soap.Id, ItemName = "Soap", Quantity = 3 });

			using (DialogBase dialog = Open (new TransferReceipt (transfer))) {
				// one company on both sides; the store has no address of its own, so the company's stands for it
				Assert.Equal (("Trade Ltd", "204567890"), (Field<Entry> (dialog, "txtToCompany").Text, Field<Entry> (dialog, "txtToUIC").Text));
				Assert.Equal (("1 Main St", "5 Market Sq"), (Field<Entry> (dialog, "txtFromAddress").Text, Field<Entry> (dialog, "txtToAddress").Text));
				Assert.Equal (3, Field<ComboBox> (dialog, "cboWaybillStatus").Model.IterNChildren ());
				Assert.False (Field<ComboBoxEntry> (dialog, "cbeMainWaybill").Visible);

				// the load of the waybill and transport types, and the send, stop at their progress windows' hidden titles
				var failed = new List<Exception> ();
				GLib.UnhandledExceptionHandler caught = args => { failed.Add (((Exception) args.ExceptionObject).InnerException ?? (Exception) args.ExceptionObject); args.ExitApplication = false; };
				GLib.ExceptionManager.UnhandledException += caught;
				try {
					while (Application.EventsPending ())
						Application.RunIteration ();
					Field<Button> (dialog, "btnOK").Click ();
				} finally {
					GLib.ExceptionManager.UnhandledException -= caught;
				}
				Assert.Equal (2, failed.Count);
				Assert.All (failed, e => Assert.Contains ("StringResources.GetString", e.StackTrace));
				Assert.Contains ("NewWaybillDialog.HandleBtnOKClicked", failed [1].StackTrace);
			}
		}

		// the invoice exporter's availability asks for the Hub's replica, which stops at a hidden name: the print options leave it out, logged; its dialog takes the invoice's parties and lines, and the waybill it makes is saved on the stand-in
		[Fact]
		public void AnIssuedInvoicesWaybillCarriesItsPartnerAndLinesToTheServiceAndTheInvoicePrintOptionsLeaveItsExporterOut ()
		{
			var exporter = BusinessDomain.InvoiceExporters.OfType<IInvoiceExporter> ().Single (e => e.GetType ().Name == "InvoiceExportExchange");
			using (var options = (Widget) Activator.CreateInstance (warehouse.GetType ("InvoicePrintOptions"), typeof (Invoice)))
				Assert.Empty (Field<Gtk.VBox> (options, "vboPrintAddons").Children);

			var sale = new Sale { PartnerId = new Partner { Name = "Client Ltd", Bulstat = "205555111" }.CommitChanges ().Id };
			sale.Details.Add (new SaleDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
			sale.Commit ();
			Invoice.CreateFromSale (sale).CommitChanges ();
			Invoice invoice = Invoice.GetIssuedForOperation (sale.Id, Warehouse.Data.OperationType.Sale);
			string recipient = null;
			ChooseEditTests.AnswerNext (dialog => { recipient = ChooseEditTests.Find<Entry> (dialog, "txtToCompany").Text; dialog.Respond (ResponseType.Cancel); });
			// each dialog's load of the waybill types stops at its progress window's hidden title, in the main loop
			GLib.UnhandledExceptionHandler caught = args => args.ExitApplication = false;
			GLib.ExceptionManager.UnhandledException += caught;
			using var stub = new RsGeStub ("seller", "secret", 777);
			string before = BusinessDomain.AppConfiguration.RsGeServiceUrl;
			try {
				exporter.Export (invoice);
				Assert.Equal ("Client Ltd", recipient);

				BusinessDomain.AppConfiguration.RsGeServiceUrl = stub.Url;
				using DialogBase dialog = (DialogBase) Activator.CreateInstance (warehouse.GetType ("NewWaybillDialog"), warehouse.GetType ("SharedDocumentExchange2").GetMethod ("DescribeDocument").Invoke (null, new object [] { invoice }));
				var waybill = (RsGeWaybillDescription) dialog.GetType ().GetMethod ("CreateWaybill", BindingFlags.NonPublic | BindingFlags.Instance).Invoke (dialog, null);
				var connector = new RsGeConnector ("seller", "secret", 0, 0);
				Assert.True (connector.CheckUserAndPassword ());
				Assert.True (connector.SendWaybill (waybill, out string error), error);
				var saved = stub.Waybills.Values.Single ().Data;
				Assert.Equal (("205555111", "Tea", "2"), ((string) saved.Element ("BUYER_TIN"), (string) saved.Descendants ("WAYBILL_ITEM").Single ().Element ("NAME"), (string) saved.Descendants ("WAYBILL_ITEM").Single ().Element ("QUANTITY")));
				// one with no lines is refused, with the service's text for its status
				waybill.Details = new RsGeWaybillDetailDescription [0];
				Assert.False (connector.SendWaybill (waybill, out error));
				Assert.Equal ("The waybill is refused", error);
			} finally {
				BusinessDomain.AppConfiguration.RsGeServiceUrl = before;
				while (Application.EventsPending ())
					Application.RunIteration ();
				GLib.ExceptionManager.UnhandledException -= caught;
			}
		}
	}
}
