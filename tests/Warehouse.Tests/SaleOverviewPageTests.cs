using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>025's sales overview page (SaleOverviewPage) as the main menu opens it, and its payment button's editor, over SQLite.</summary>
	[Collection ("ModulesDatabase")]
	public class SaleOverviewPageTests
	{
		static SaleOverviewPageTests ()
		{
			Application.Init ();
		}

		// Payment: the payment window opens on the saved sale its row names, and the payments entered are saved for it
		[Fact]
		public void ThePaymentOfASavedSaleIsSavedForIt () => BusinessServicesTests.Run ("SQLite", provider => {
			PaymentType cash = new PaymentType { Name = "Cash", BaseType = BasePaymentType.Cash }.CommitChanges ();
			var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
			sale.Details.Add (new SaleDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 2, PriceOut = 5 });
			sale.Commit ();
			SourceItemId Row (long id) => new SourceItemId (DbTable.Sales) { { DataField.OperationType, OperationType.Sale }, { DataField.OperationId, id } };

			ChooseEditTests.AnswerNext (dialog => { ChooseEditTests.Find<Entry> (dialog, "txtAmount" + cash.Id).Text = "10"; dialog.Respond (ResponseType.Ok); });
			Assert.True (EntityEditor.OpenEntityForEdit (Row (sale.Id)));
			Assert.Equal (new [] { (cash.Id, 10.0, (long) PaymentMode.Paid) }, provider.ExecuteList<EditNewPaymentTests.PaymentRow> ("SELECT Type, Qtty, Mode FROM payments WHERE Acct = @id", new DbParam ("id", sale.Id)).Select (p => (p.Type, p.Qtty, p.Mode)));
			Assert.False (EntityEditor.OpenEntityForEdit (Row (sale.Id + 100)));
		});
	}
}
