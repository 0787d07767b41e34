using System.Collections;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Component.Documenting;
using Warehouse.Sync.Common.Exchange;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The Hub's sharing of documents through the cloud: a sale's receipt and invoice described
	/// (SharedDocumentExchange2's documents half) as the cloud receives them, and the e-mail
	/// exporters at /Warehouse/Component/DocumentExchange and /ExportedFileProcessor, on SQLite.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class CloudDocumentSharingTests : IDisposable
	{
		static readonly Type exchange = typeof (BusinessDomain).Assembly.GetType ("SharedDocumentExchange2");
		readonly string database;
		readonly Sale sale;

		public CloudDocumentSharingTests ()
		{
			database = PresentationTests.ConnectNewDatabase ("cloud-sharing");
			BusinessDomain.InitAddins (Path.Combine (Path.GetTempPath (), "warehouse-tests-addins"));
			Partner partner = new Partner { Code = "P1", Name = "Trade Ltd", Bulstat = "BG123" }.CommitChanges ();
			VATGroup vat = new VATGroup { Code = "B", Name = "B", VatValue = 20 }.CommitChanges ();
			// no first barcode: the second one is shared
			Item tea = new Item { Code = "T1", Name = "Tea", BarCode2 = "4006381333931", VatGroupId = vat.Id }.CommitChanges ();
			sale = new Sale { PartnerId = partner.Id };
			sale.Details.Add (new SaleDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 2, PriceOut = 5, VATOut = 1 });
			sale.Commit ();
		}

		public void Dispose () => DatabaseTests.Leave (database);

		static SharedDocumentDescription Describe (string method, object document) =>
			(SharedDocumentDescription) exchange.GetMethod (method).Invoke (null, new [] { document });

		[Fact]
		public void ASalesReceiptAndInvoiceAreDescribedWithTheirPartiesTotalsAndLines ()
		{
			BusinessDomain.AppConfiguration.VATIncluded = false;
			SharedDocumentDescription receipt = Describe ("DescribeOperation", sale);
			Assert.Equal ("Sale Receipt", receipt.Title);
			Assert.Equal (("Trade Ltd", "BG123"), (receipt.RecipientName, receipt.RecipientNumber));
			Assert.Equal ((10d, 12d, 2d), (receipt.Total, receipt.TotalPlusVAT, receipt.VAT));
			SharedDocumentDetailDescription line = Assert.Single (receipt.Details);
			Assert.Equal (("T1", "4006381333931", "B"), (line.ItemCode, line.ItemBarcode, line.TaxCode));
			// the price is without VAT here: the tax of the group's rate is added to it
			Assert.Equal ((5d, 6d, 1d, 20d, 2d), (line.PriceWithoutTax, line.PriceWithTax, line.Tax, line.TaxRate, line.Quantity));
			Assert.Equal (Currency.Default.Name, line.Currency);

			Invoice invoice = Invoice.CreateFromSale (sale);
			invoice.LoadOperations (new [] { sale }, true);
			SharedDocumentDescription described = Describe ("DescribeDocument", invoice);
			Assert.Equal (invoice.DocumentNumber, described.Number);
			// the invoice line's VAT is of both pieces; the tax shared is of one
			Assert.Equal ((1d, 6d), (Assert.Single (described.Details).Tax, described.Details [0].PriceWithTax));
		}

		[Fact]
		public void TheEmailSharingSkipsAWrongAddressAndStopsAtTheCloudServicesHiddenAddress ()
		{
			IExportedFileProcessor processor = ComponentHelper.ExportedFileProcessors.Single (p => p.GetType ().Name == "ExportEmailProcessor");
			Assert.Contains (Mono.Addins.AddinManager.GetExtensionObjects<IDocumentExporter> ("/Warehouse/Component/DocumentExchange"), e => e.GetType ().Name == "DocumentExportExchange");
			var settings = new ExportSettings { Email = "nobody", EmailBody = "Hello" };
			processor.ProcessExportedFile (settings, new string [0], new List<Form> { new Form () });
			Assert.Equal (("Hello", false), (settings.EmailBody, settings.EmailBodyIsHtml));

			settings.Email = "buyer@example.com";
			// the Manage service's default address is a hidden string
			Exception failed = Assert.ThrowsAny<Exception> (() => processor.ProcessExportedFile (settings, new string [0], new List<Form> { new Form () }));
			Assert.Contains ("ManageServiceClient.GetEndpointAddress", failed.StackTrace);
		}
	}
}
