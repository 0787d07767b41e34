using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>The payment window (EditNewPayment) with the payment widgets registered at /Warehouse/Presentation/PaymentWidget, over SQLite.</summary>
	[Collection ("ModulesDatabase")]
	public class EditNewPaymentTests
	{
		static EditNewPaymentTests ()
		{
			Application.Init ();
		}

		static ResponseType Pay (EditNewPayment window, params (PaymentType type, string amount) [] amounts)
		{
			ChooseEditTests.AnswerNext (dialog => {
				foreach (var (type, amount) in amounts)
					ChooseEditTests.Find<Entry> (dialog, "txtAmount" + type.Id).Text = amount;
				dialog.Respond (ResponseType.Ok);
			});
			return window.Run ();
		}

		// a sale of 10 paid 5 in cash and 10 by card: the change goes back out of the cash and the
		// payments are saved with the sale; paid 4, the rest stays due, and below zero is refused; 025's invoice receipt widget
		// puts its copies in the settings
		[Fact]
		public void ThePaymentsEnteredAreSavedWithTheOperationTheChangeReturnedAndTheRestDue () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
			PaymentType cash = new PaymentType { Name = "Cash", BaseType = BasePaymentType.Cash }.CommitChanges ();
			PaymentType card = new PaymentType { Name = "Card", BaseType = BasePaymentType.Card }.CommitChanges ();
			BusinessDomain.AppConfiguration.ShowInPaymentPrintInvoiceCopy = true;
			BusinessDomain.AppConfiguration.ShowInPaymentPrintInvoiceCopyCount = 3;
			var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id, LocationId = new Location { Name = "Shop" }.CommitChanges ().Id };
			sale.Details.Add (new SaleDetail { ItemId = new Business.Entities.Item { Code = "A1", Name = "Apples" }.CommitChanges ().Id, Quantity = 2, PriceOut = 5 });

			PaymentSettings settings;
			using (var window = new EditNewPayment (sale, cash.Id)) {
				Assert.Equal (ResponseType.Ok, Pay (window, (cash, "5"), (card, "10")));
				Assert.Equal (card.Id, window.PrimaryPaymentTypeId);
				settings = window.GetSettings ();
			}
			Assert.Equal ((true, 3), (settings.PrintInvoiceCopy, settings.InvoiceCopyCount));
			settings.ProcessExternalPayments (sale);
			sale.CommitChanges ();
			Assert.Equal (new [] { (card.Id, 10.0, (long) PaymentMode.Paid) }, provider.ExecuteList<PaymentRow> ("SELECT Type, Qtty, Mode FROM payments WHERE Acct = @id", new DbParam ("id", sale.Id)).Select (p => (p.Type, p.Qtty, p.Mode)));

			// an amount below zero is refused and asked for again
			string refused = null;
			using (var window = new EditNewPayment (sale)) {
				ChooseEditTests.AnswerNext (dialog => { ChooseEditTests.Find<Entry> (dialog, "txtAmount" + cash.Id).Text = "-1"; dialog.Respond (ResponseType.Ok); });
				ChooseEditTests.AnswerNext (error => { refused = string.Join (" ", ((Container) error.VBox.Children [0]).AllChildren.OfType<Label> ().Select (l => l.Text)); error.Respond (ResponseType.Ok); });
				Assert.Equal (ResponseType.Ok, Pay (window, (cash, "4")));
				settings = window.GetSettings ();
			}
			Assert.Contains ("\"-1\" is not a valid amount", refused);
			Assert.Equal (new [] { (cash.Id, 4.0, PaymentMode.Paid), (cash.Id, 6.0, PaymentMode.Due) }, settings.Payments.Select (p => ((long) p.TypeId, p.Quantity, p.Mode)));
		});

		public class PaymentRow
		{
			public long Type { get; set; }
			public double Qtty { get; set; }
			public long Mode { get; set; }
		}
	}
}
