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

		// reprint: the waste printer reads the wastes, makes their protocols and shows its print dialog
		[Fact]
		public void TheWastePrinterShowsTheProtocolsOfTheWastesInItsPrintDialog () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			BusinessDomain.AppConfiguration = new ConfigurationProvider ();
			BusinessDomain.AppConfiguration.Addins [typeof (AdvancedOperations.Business.Configuration)] = new AdvancedOperations.Business.Configuration ();
			var waste = new Waste { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
			waste.Details.Add (new WasteDetail { ItemId = 1, Quantity = 2 });
			waste.Commit ();
			var titles = new List<string> ();
			BusinessDomain.LoggedUser = new User { Id = 1, Name = "Owner" };
			try {
				ChooseEditTests.AnswerNext (dialog => { titles.Add (dialog.Title); dialog.Respond (ResponseType.Cancel); });
				Assert.True (EntityPrinter.PrintOperations (Data.OperationType.Waste, waste.Id));
				Assert.Equal ("PrintMultiplePrintLabelTitle", Assert.Single (titles));
				Assert.False (EntityPrinter.PrintOperations (Data.OperationType.Waste, waste.Id + 100));
			} finally {
				BusinessDomain.LoggedUser = null;
				BusinessDomain.AppConfiguration.Addins.Remove (typeof (AdvancedOperations.Business.Configuration));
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
