using System;
using System.Collections.Generic;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Warehouse.Widgets.CustomDraw;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 020's PromptPaymentController, which the kiosk's order screen installs in place of the
	/// program's payment prompt: the payment processors' prompts go to the screen's messages.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class PromptPaymentControllerTests
	{
		// the terminal's wait runs on another thread inside the caller's transaction; a cancelled wait cancels the payment, hides the prompt, and uninstalling puts the program's prompt back
		[Fact]
		public void TheWaitRunsInTheCallersTransactionAndACancelCancelsThePayment () => BusinessServicesTests.Run ("SQLite", provider => {
			Type type = typeof (BusinessDomain).Assembly.GetType ("Warehouse.TouchScreen.PromptPaymentController");
			PaymentUIController prior = PaymentUIController.Controller;
			var shown = new List<RoundedMessage.MessageType> ();
			bool hidden = false;
			type.GetMethod ("Install").Invoke (null, new object [] {
				new Action<Func<string>, RoundedMessage.MessageType> ((text, kind) => shown.Add (kind)),
				new Action<Func<string>, ManualResetEvent> ((text, wait) => { }), new Action (() => hidden = true) });
			try {
				Assert.IsType (type, PaymentUIController.Controller);
				bool inTransaction = false;
				PaymentProcessorResult result;
				using (new DbTransaction (provider))
					result = PaymentUIController.Controller.ShowPromptAndWait (new Payment { Quantity = 5 }, (wait, done) => {
						inTransaction = TransactionContext.GetCurrent (provider) != null;
						done (true);
					});
				Assert.Equal (PaymentProcessorResult.Cancelled, result);
				Assert.True (inTransaction);
				Assert.True (hidden);
				Assert.Equal (RoundedMessage.MessageType.CardPayment, Assert.Single (shown));
			} finally {
				type.GetMethod ("Uninstall").Invoke (null, null);
			}
			Assert.Same (prior, PaymentUIController.Controller);
		});
	}
}
