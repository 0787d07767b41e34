using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// An invoice's international form (the invoice print options' international copy): the
	/// invoice's number and lines on 015's international invoice form, while the invoice keeps its own.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class InternationalInvoiceTests
	{
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void TheInternationalCopyOfASalesInvoiceHasItsLinesAndItsOwnForm (string kind) => BusinessServicesTests.Run (kind, provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
			sale.Details.Add (new SaleDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
			sale.Commit ();
			Invoice invoice = Invoice.CreateFromSale (sale);
			invoice.LoadOperations (new Operation [] { sale }, true);

			InvoiceBase international = invoice.GetInternational ();
			Assert.True (international.IsInternational);
			Assert.Equal ((invoice.Number, "Tea", sale.Id), (international.Number, international.Details.Single ().ItemName, international.GetAllOperations ().Single ().Id));
			Assert.Equal ("InternationalInvoice", ComponentHelper.GetFormXmlRoot (international, out CustomFormProvider form, useCache: false).Attribute ("formName").Value);
			Assert.Equal ("InternationalInvoiceFormProvider", form.GetType ().Name);
			Assert.Equal ("Invoice", ComponentHelper.GetFormXmlRoot (invoice, out form, useCache: false).Attribute ("formName").Value);
			Assert.NotNull (ComponentHelper.LoadForm (international));
		});
	}
}
