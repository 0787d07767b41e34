using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>The Hub's (003) RS.GE waybill option in the payment window (PaymentSendWidget at /Warehouse/Presentation/PaymentWidget), over SQLite.</summary>
	[Collection ("ModulesDatabase")]
	public class PaymentSendWidgetTests
	{
		static PaymentSendWidgetTests ()
		{
			Application.Init ();
		}

		// the payment window asks the option for a sale; it first looks for the Hub's replica, whose session stops at its hidden name, so the window opens without it
		[Fact]
		public void ThePaymentWindowsWaybillOptionStopsAtTheHubSessionsHiddenName () => BusinessServicesTests.Run ("SQLite", provider => {
			BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "payment-send-widget-addins"));
			var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id, LocationId = 1 };
			sale.Details.Add (new SaleDetail { ItemId = new Warehouse.Business.Entities.Item { Name = "Apples" }.CommitChanges ().Id, Quantity = 2, PriceOut = 5 });
			IPaymentWidget widget = AddinManager.GetExtensionObjects<IPaymentWidget> ("/Warehouse/Presentation/PaymentWidget").Single (w => w.GetType ().Name == "PaymentSendWidget");

			Assert.Equal ("ClientSessionHelper", Assert.Throws<System.TypeInitializationException> (() => widget.Initialize (sale)).TypeName);
			using (var window = new EditNewPayment (sale))
				Assert.DoesNotContain (RegisteredDialogsTests.Descendants (window.DialogControl).OfType<CheckButton> (), check => check.Label == "Send waybill to RS.GE");
		});
	}
}
