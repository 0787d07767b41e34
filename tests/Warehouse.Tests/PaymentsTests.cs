using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Payments;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// The payment processors as the program joins them: the processor records and their check,
	/// the processors read at /Warehouse/Business/PaymentProcessor, a sale's payment saved through
	/// them, and the licence limit of 019's processors (no licence here).
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class PaymentsTests : UnlicensedTests
	{
		[Theory, MemberData (nameof (ModulesDatabaseCollection.Providers), MemberType = typeof (ModulesDatabaseCollection))]
		public void AProcessorRecordLeftEmptyIsRefusedByItsOwnCheckAndAFilledOneIsKept (string kind)
		{
			DataProvider provider = ModulesDatabaseCollection.Connect (kind);
			if (provider == null)
				return;
			try {
				var empty = new PaymentProcessor { Enabled = true };
				var codes = new System.Collections.Generic.List<int> ();
				Assert.False (empty.Validate (args => { codes.Add (args.Code); return true; }, null));
				Assert.Equal (new [] { (int) PaymentProcessor.ValidationCodes.NoName, (int) PaymentProcessor.ValidationCodes.InvalidType }, codes);

				var record = new PaymentProcessor { Name = "Till card", Enabled = true, TypeName = "EveryPay", PaymentTypeIds = new long [] { 2, 3 }, SerialPort = "/dev/pts/9", TerminalId = "1172353" }.CommitChanges ();
				PaymentProcessor loaded = PaymentProcessor.GetAll ().Single ();
				Assert.Equal ((record.Id, "Till card", "2;3", "/dev/pts/9", "1172353"), (loaded.Id, loaded.Name, loaded.PaymentTypes, loaded.SerialPort, loaded.TerminalId));
				Assert.Equal (new long [] { 2, 3 }, (long []) loaded.GetParameters () [PaymentProcessorParameters.SupportedTypeIdsCsv]);
			} finally {
				BusinessDomain.ReinitializePaymentProcessors ();
				ModulesDatabaseCollection.Drop (provider);
			}
		}

		[Fact]
		public void TheRegisteredProcessorsAreReadAndOneWhoseTypeNameIsHiddenIsLeftOut ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			Assert.DoesNotContain (BusinessDomain.AllPaymentProcessors, p => p.GetType ().Name == "PromptPaymentProcessor");
			new PaymentProcessor { Name = "Prompt", Enabled = true, TypeName = "PromptPaymentProcessor", PaymentTypeIds = new long [] { 2 } }.CommitChanges ();
			Assert.Empty (BusinessDomain.PaymentProcessors);

			var sale = new Business.Operations.Sale ();
			Payment payment = new Payment (sale, PaymentMode.Paid) { TypeId = 2, Quantity = 5 }.CommitChanges ();
			Assert.Equal (PaymentMode.Paid, Payment.GetForOperation (sale, PaymentMode.Paid).Single (p => p.Id == payment.Id).Mode);
		}

		[Fact]
		public void WithoutALicenceASalesPaymentPassesTheMobileMoneyProcessorUnchargedWithOneNotice ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			var controller = new WarningCounter ();
			PaymentUIController.Controller = controller;
			try {
				using (var gateway = new MobileMoneyGatewayStub (100)) {
					new PaymentProcessor { Name = "Mobile money", Enabled = true, TypeName = "Cashmatic", PaymentTypeIds = new long [] { 2 }, CommunicationKey = gateway.Url }.CommitChanges ();
					var sale = new Business.Operations.Sale ();
					Payment first = new Payment (sale, PaymentMode.Paid) { TypeId = 2, Quantity = 5 }.CommitChanges ();
					Payment second = new Payment (sale, PaymentMode.Paid) { TypeId = 2, Quantity = 7 }.CommitChanges ();

					Assert.Contains (BusinessDomain.PaymentProcessors, p => p.GetType ().Name == "MobilePaymentProcessor");
					Assert.All (Payment.GetForOperation (sale, PaymentMode.Paid), p => Assert.Null (p.TransactionNumber));
					Assert.Equal (new [] { first.Id, second.Id }, Payment.GetForOperation (sale, PaymentMode.Paid).Select (p => p.Id));
					Assert.Equal ((1, 0), (controller.LicenceWarnings, controller.Prompts));
					Assert.Empty (gateway.Wallets);
				}
			} finally {
				PaymentUIController.Controller = new PaymentUIController ();
				typeof (BusinessDomain).Assembly.GetType ("LicensedProcessorBase").GetMethod ("SetLimitWarningShown").Invoke (null, new object [] { false });
			}
		}

		[Fact]
		public void APaymentAProcessorRefusesIsSavedAsDueAndTheProcessorsAreToldOfTheSavedOnes ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			var refusing = new CardOnlyUnder (10);
			BusinessDomain.PaymentProcessors.Add (refusing);
			var sale = new Business.Operations.Sale ();
			Payment refused = new Payment (sale, PaymentMode.Paid) { TypeId = 2, Quantity = 25 }.CommitChanges ();
			Payment paid = new Payment (sale, PaymentMode.Paid) { TypeId = 2, Quantity = 4 }.CommitChanges ();
			Payment cash = new Payment (sale, PaymentMode.Paid) { TypeId = 1, Quantity = 25 }.CommitChanges ();

			Assert.Equal (new [] { refused.Id }, Payment.GetForOperation (sale, PaymentMode.Due).Select (p => p.Id));
			Assert.Equal (new [] { paid.Id, cash.Id }, Payment.GetForOperation (sale, PaymentMode.Paid).Select (p => p.Id));
			Assert.Equal (new [] { refused.Id, paid.Id, cash.Id }, refusing.Committed);
		}

		/// <summary>
		/// A sale paid in the payment window (EditNewPayment) and finalized as the order page does it
		/// behind its licence check: each amount typed becomes a payment of its type, and the sale's
		/// save hands it to the processor set for that type. The mobile-money processor is set for the
		/// mobile type: that payment reaches it (unlicensed it shows the licence notice once and passes
		/// uncharged), the cash one does not.
		/// </summary>
		[Fact]
		public void ThePaymentWindowsMobileAmountGoesThroughTheProcessorSetForItsTypeWhenTheSaleIsSaved ()
		{
			Gtk.Application.Init ();
			Component.ComponentHelper.SetUIThread ();
			database = PresentationTests.ConnectNewDatabase ("payments");
			PaymentType cash = new PaymentType { Name = "Cash", BaseType = BasePaymentType.Cash }.CommitChanges ();
			PaymentType mobile = new PaymentType { Name = "M-Pesa", BaseType = BasePaymentType.Card }.CommitChanges ();
			Item tea = new Item { Name = "Tea" }.CommitChanges ();
			var gateway = new MobileMoneyGatewayStub (100);
			new PaymentProcessor { Name = "Mobile money", Enabled = true, TypeName = "Cashmatic", PaymentTypeIds = new [] { mobile.Id }, CommunicationKey = gateway.Url }.CommitChanges ();
			var controller = new WarningCounter ();
			PaymentUIController.Controller = controller;
			Business.Operations.Sale Pay (long typeId)
			{
				var sale = new Business.Operations.Sale ();
				sale.Details.Add (new Business.Operations.SaleDetail { ItemId = tea.Id, ItemName = "Tea", Quantity = 2, PriceOut = 5, VATOut = 1 });
				using (var window = new Presentation.Dialogs.EditNewPayment (sale, typeId)) {
					ChooseEditTests.AnswerNext (dialog => dialog.Respond (Gtk.ResponseType.Ok));
					Assert.Equal (Gtk.ResponseType.Ok, window.Run ());
					window.GetSettings ().ProcessExternalPayments (sale);
				}
				BusinessDomain.DeviceManager.FinalizeOperation (new Business.Operations.FinalizeOperationOptions { Sale = sale, Action = Business.Operations.FinalizeAction.CommitDocument });
				return sale;
			}
			try {
				Pay (cash.Id);
				Assert.Equal (0, controller.LicenceWarnings);
				Payment payment = Payment.GetForOperation (Pay (mobile.Id), PaymentMode.Paid).Single ();
				Assert.Equal (1, controller.LicenceWarnings);
				Assert.Equal ((mobile.Id, 12d, null), ((long) payment.TypeId, payment.Quantity, payment.TransactionNumber));
				Assert.Empty (gateway.Wallets);
			} finally {
				gateway.Dispose ();
				PaymentUIController.Controller = new PaymentUIController ();
				typeof (BusinessDomain).Assembly.GetType ("LicensedProcessorBase").GetMethod ("SetLimitWarningShown").Invoke (null, new object [] { false });
			}
		}

		[Fact]
		public void TheStartInstallsThePaymentPromptWhichShowsThePaymentUntilTheProcessorAnswersOrTheCashierCancels ()
		{
			Gtk.Application.Init ();
			Component.ComponentHelper.SetUIThread ();
			database = PresentationTests.ConnectNewDatabase ("payments");
			Presentation.IStartupLauncher launcher = Mono.Addins.AddinManager.GetExtensionObjects<Presentation.IStartupLauncher> ("/Warehouse/Presentation/StartUp")
				.Single (l => l.GetType ().Name == "PictureResourceLauncher");
			launcher.Launch (status => { });
			PaymentUIController prompt = PaymentUIController.Controller;
			try {
				Assert.Equal ("PaymentPromptController", prompt.GetType ().Name);
				var payment = new Payment { TypeId = 2, Quantity = 12.5 };
				Assert.Equal (PaymentProcessorResult.Success, prompt.ShowPromptAndWait (payment, (cancel, done) => done (true)));
				Assert.Equal (PaymentProcessorResult.Cancelled, prompt.ShowPromptAndWait (payment, (cancel, done) => done (false)));

				bool cancelled = false;
				ChooseEditTests.AnswerNext (dialog => ChooseEditTests.Find<Gtk.Button> (dialog, "btnCancel").Click ());
				Assert.Equal (PaymentProcessorResult.Cancelled, prompt.ShowPromptAndWait (payment, (cancel, done) => {
					cancelled = cancel.WaitOne (10000);
					done (!cancelled);
				}));
				Assert.True (cancelled);
			} finally {
				PaymentUIController.Controller = new PaymentUIController ();
				typeof (Component.ComponentHelper).GetField ("uiThreadId", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, -1);
			}
		}

		/// <summary>
		/// The serial terminals behind the licence check, on the stand-in their port setting points
		/// at: each sends its first frame (the STX/ETX terminal's handshake with the system id, EveryPay's
		/// status request with the shop id), which the terminal takes, and then stops at the hidden
		/// text of the line it logs the frame with: the payment is not approved.
		/// </summary>
		[Fact]
		public void TheSerialTerminalsSendTheirFirstFrameAndStopAtTheHiddenLineTheyLogItWith ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			foreach (var (type, step, first) in new [] { ("TerminalPaymentProcessor2", "PurchaseAndWait", "101000999002\x1cMPOS00001"), ("SerialCardPaymentProcessor", "ProcessPaymentSale", "142") })
				using (var terminal = new Stubs.FakeFramedTerminal ()) {
					var processor = (PaymentProcessorBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType (type), true);
					processor.Connect (new PaymentProcessor { PaymentTypeIds = new long [] { 2 }, SerialPort = terminal.PortSetting, LocationId = type == "SerialCardPaymentProcessor" ? "42" : "POS00001" }.GetParameters ());
					var payment = new Payment { OperationType = OperationType.Sale, TypeId = 2, Quantity = 12.5 };
					try {
						object result = processor.GetType ().GetMethod (step, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke (processor, new object [] { payment });
						Assert.Equal (PaymentProcessorResult.Cancelled, result);
					} finally {
						processor.Disconnect ();
					}
					Assert.Equal (first, FirstFrame (terminal));
					Assert.Null (payment.TransactionNumber);
				}
		}

		/// <summary>
		/// The Sybedor pinpad (SerialTerminalProcessor): its type name is hidden, so the host logs it and
		/// leaves it out of the registered processors. Behind the licence check, on the stand-in pad its
		/// port setting points at, a sale opens the pad with the identity query, reads the pad's answer
		/// (its response code 18) and stops at the hidden text the session key is written out with: the
		/// pad does not open, and the payment fails, not approved.
		/// </summary>
		[Fact]
		public void ThePinpadSaleReadsThePadsAnswerToItsIdentityQueryAndStopsAtTheHiddenTextOfItsSessionKey ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			Assert.DoesNotContain (BusinessDomain.AllPaymentProcessors, p => p.GetType ().Name == "SerialTerminalProcessor");
			PaymentUIController.Controller = new WarningCounter ();
			using (var pad = new Stubs.FakePinpad ()) {
				var processor = (PaymentProcessorBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("SerialTerminalProcessor"), true);
				processor.Connect (new PaymentProcessor { PaymentTypeIds = new long [] { 2 }, SerialPort = pad.PortSetting, BaudRate = 115200 }.GetParameters ());
				var payment = new Payment { OperationType = OperationType.Sale, TypeId = 2, Quantity = 12.5 };
				object result = processor.GetType ().BaseType.GetMethod ("ProcessPaymentInternal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke (processor, new object [] { payment });
				Assert.Equal (PaymentProcessorResult.Failed, result);
				Assert.Equal (new byte [] { 1 }, Assert.Single (pad.Frames));
				object session = processor.GetType ().BaseType.GetField ("processor", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue (processor);
				Assert.Equal (18, session.GetType ().GetField ("ResponseCode").GetValue (session));
				Assert.Null (payment.TransactionNumber);
			}
		}

		/// <summary>
		/// The pinpad's answer gives its amounts in minor units: the card slip prints them with their
		/// cents, and a date without its time tag falls back to the current time.
		/// </summary>
		[Fact]
		public void ThePinpadsAnswerPrintsItsAmountsWithTheirCents ()
		{
			var tlvs = new [] { new Warehouse.Payments.Processors.Sybedor.Tlv (0x81, new byte [] { 0x04, 0xD2 }), new Warehouse.Payments.Processors.Sybedor.Tlv (0xDF04, new byte [] { 0x04, 0xD2 }), new Warehouse.Payments.Processors.Sybedor.Tlv (0x9A, new byte [] { 0x24, 0x01, 0x31 }) };
			object response = Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("TransactionResponse3"), new object [] { tlvs });
			string Call (string method) => (string) response.GetType ().GetMethod (method).Invoke (response, null);
			Assert.Equal (12.34m.ToString ("0.00"), Call ("FormatBaseAmount"));
			Assert.Equal (12.34m.ToString ("0.00"), Call ("FormatTotalAmount"));
			Assert.Equal (12.34m.ToString ("0.00"), Call ("FormatGrandTotal"));
			Assert.Equal (DateTime.Today, ((DateTime) response.GetType ().GetMethod ("GetTransactionDateTime").Invoke (response, null)).Date);
		}

		/// <summary>
		/// The Ingenico terminal (SerialTerminalPaymentProcessor, "IngenicoDSmart") behind the licence
		/// check, on the stand-in its port setting points at: a sale goes as one frame with the amount in
		/// minor units, function 1 and the terminal id; the card that holds too little declines it (the
		/// payment keeps no transaction number), and once it holds the amount the sale is approved and the
		/// payment saved with the card number.
		/// </summary>
		[Fact]
		public void TheIngenicoTerminalDeclinesASaleBeyondTheCardsBalanceAndApprovesOneWithinIt ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			Assert.Contains (BusinessDomain.AllPaymentProcessors, p => p.TypeName == "IngenicoDSmart");
			using (var terminal = new Stubs.FakeIngenicoTerminal ()) {
				var processor = (PaymentProcessorBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("SerialTerminalPaymentProcessor"), true);
				processor.Connect (new PaymentProcessor { PaymentTypeIds = new long [] { 2 }, SerialPort = terminal.PortSetting, BaudRate = 115200, TerminalId = "T0001" }.GetParameters ());
				var sale = new Business.Operations.Sale ();
				Payment payment = new Payment (sale, PaymentMode.Paid) { OperationType = OperationType.Sale, TypeId = 2, Quantity = 12.5 }.CommitChanges ();
				var request = processor.GetType ().GetMethod ("RequestPayment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				try {
					Assert.Equal (PaymentProcessorResult.Cancelled, request.Invoke (processor, new object [] { payment }));
					Assert.Null (payment.TransactionNumber);
					terminal.Balance = 5000;
					Assert.Equal (PaymentProcessorResult.Success, request.Invoke (processor, new object [] { payment }));
				} finally {
					processor.Disconnect ();
				}
				var sent = terminal.Frames;
				Assert.Equal (("1250", "1", "T0001"), (sent [0] [4], sent [0] [24], sent [0] [41]));
				Assert.Equal ((2, 3750L), (sent.Length, terminal.Balance));
				Assert.Equal ("TID:4111********1111", Payment.GetForOperation (sale, PaymentMode.Paid).Single ().TransactionNumber);
			}
		}

		/// <summary>
		/// Deleting a payment the Ingenico terminal approved asks the terminal for its reversal
		/// (function 4) on the card number and the original amount the payment keeps.
		/// </summary>
		[Fact]
		public void TheIngenicoTerminalIsAskedToReverseADeletedPaymentOnItsCardNumber ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			using (var terminal = new Stubs.FakeIngenicoTerminal ()) {
				var processor = (PaymentProcessorBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("SerialTerminalPaymentProcessor"), true);
				processor.Connect (new PaymentProcessor { PaymentTypeIds = new long [] { 2 }, SerialPort = terminal.PortSetting, BaudRate = 115200, TerminalId = "T0001" }.GetParameters ());
				var payment = new Payment (new Business.Operations.Sale (), PaymentMode.Paid) { TypeId = 2, Quantity = 0, OriginalQuantity = 12.5, TransactionNumber = "TID:4111********1111" };
				try {
					processor.PaymentDeleting (payment);
				} finally {
					processor.Disconnect ();
				}
				var sent = Assert.Single (terminal.Frames);
				Assert.Equal (("4", "4111********1111", "1250"), (sent [24], sent [2], sent [4]));
			}
		}

		/// <summary>
		/// The Ingenico end-of-day action (EndOfDayBatchAction) is offered once an Ingenico processor is
		/// set up; its run asks each terminal for its end-of-day report and stops at the hidden format of
		/// the request's trace number (logged): the terminal gets no frame.
		/// </summary>
		[Fact]
		public void TheIngenicoEndOfDayActionIsOfferedWithItsTerminalAndStopsAtTheHiddenTraceNumberFormat ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			Presentation.ICustomEndOfDayAction action = EndOfDayAction ("EndOfDayBatchAction");
			Assert.False (action.Available);
			using (var terminal = new Stubs.FakeIngenicoTerminal ()) {
				new PaymentProcessor { Name = "Ingenico", Enabled = true, TypeName = "IngenicoDSmart", PaymentTypeIds = new long [] { 2 }, SerialPort = terminal.PortSetting, BaudRate = 115200, TerminalId = "T0001" }.CommitChanges ();
				BusinessDomain.ReinitializePaymentProcessors ();
				Assert.True (action.Available);
				var progress = new System.Collections.Generic.List<double> ();
				action.Run (1, progress.Add);
				Assert.Equal (new [] { 0d }, progress);
				Assert.Empty (terminal.Frames);
			}
		}

		/// <summary>
		/// The pinpad's end-of-day action (PaymentTerminalEndOfDayAction) is offered once a Sybedor pinpad
		/// processor is connected (its type name is hidden, so the host never connects one); its run checks
		/// the pad for sales to reverse: it opens the pad with the identity query and stops at the hidden
		/// text of the session key (logged), so nothing is voided.
		/// </summary>
		[Fact]
		public void ThePinpadEndOfDayActionOpensThePadAndStopsAtTheHiddenTextOfItsSessionKey ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			Presentation.ICustomEndOfDayAction action = EndOfDayAction ("PaymentTerminalEndOfDayAction");
			Assert.False (action.Available);
			using (var pad = new Stubs.FakePinpad ()) {
				var processor = (PaymentProcessorBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("SerialTerminalProcessor"), true);
				processor.Connect (new PaymentProcessor { PaymentTypeIds = new long [] { 2 }, SerialPort = pad.PortSetting, BaudRate = 115200 }.GetParameters ());
				BusinessDomain.PaymentProcessors.Add (processor);
				Assert.True (action.Available);
				var progress = new System.Collections.Generic.List<double> ();
				action.Run (1, progress.Add);
				Assert.Equal (new [] { 0d }, progress);
				Assert.Equal (new byte [] { 1 }, Assert.Single (pad.Frames));
			}
		}

		/// <summary>
		/// The Sogec (ethysCARD) terminal behind the licence check, on the stand-in middleware its URL
		/// setting points at (its type name is hidden, so the host never connects one): a sale stops at the
		/// hidden name of its login operation (logged) and logs out, leaving the payment without a
		/// transaction number; the settle action, offered once such a processor is connected, logs in for
		/// the settlement, settles, reads the totals receipt the middleware then holds and stops at the
		/// hidden names of the message kinds (logged), logging out.
		/// </summary>
		[Fact]
		public void TheSogecSaleStopsAtItsHiddenLoginOperationAndItsSettlementAtTheHiddenMessageKinds ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			Presentation.ICustomEndOfDayAction action = EndOfDayAction ("SettleProcessorsAction");
			Assert.False (action.Available);
			using (var middleware = new SogecMiddlewareStub ("dXNlcjpwYXNz")) {
				var processor = (PaymentProcessorBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("TerminalPaymentProcessor4"), true);
				processor.Connect (new PaymentProcessor { PaymentTypeIds = new long [] { 2 }, EndpointUrl = middleware.Url, TerminalId = "3", CommunicationKey = "dXNlcjpwYXNz" }.GetParameters ());
				var sale = new Business.Operations.Sale ();
				Payment payment = new Payment (sale, PaymentMode.Paid) { OperationType = OperationType.Sale, TypeId = 2, Quantity = 12.5, TransactionNumber = "x" }.CommitChanges ();
				object result = processor.GetType ().BaseType.GetMethod ("ProcessCommitment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke (processor, new object [] { payment });
				Assert.Equal ((PaymentProcessorResult.Cancelled, null), (result, Payment.GetById (payment.Id).TransactionNumber));
				Assert.Equal (new [] { "DataPhone/Logout" }, middleware.Calls);

				BusinessDomain.PaymentProcessors.Add (processor);
				Assert.True (action.Available);
				action.Run (1, progress => { });
				Assert.Equal (new [] { "DataPhone/Logout", "DataPhone/Login", "DataPhone/Settlement", "DataPhone/Logout" }, middleware.Calls);
				Assert.Equal (0, middleware.WaitingMessages);
			}
		}

		/// <summary>
		/// The payments menu launcher (PaymentsMenuLauncher, at /Warehouse/Presentation/Menu) names its
		/// item by a hidden string: it stops there (the host logs it) and the main menu gets no payments
		/// item; the list it would open is driven by PaymentProcessorSettingsTests.
		/// </summary>
		[Fact]
		public void ThePaymentsMenuStopsAtTheHiddenNameOfItsItem ()
		{
			Gtk.Application.Init ();
			BusinessDomain.AppConfiguration = new InMemoryConfigurationHolder ();
			var main = new Presentation.FrmMain ();
			int items = main.MainMenu.Count;
			Presentation.IMenuLauncher launcher = Mono.Addins.AddinManager.GetExtensionObjects<Presentation.IMenuLauncher> ("/Warehouse/Presentation/Menu", false)
				.Single (l => l.GetType ().Name == "PaymentsMenuLauncher");
			Assert.ThrowsAny<Exception> (() => launcher.Initialize (main));
			Assert.Equal (items, main.MainMenu.Count);
			main.Window.Destroy ();
		}

		/// <summary>
		/// The EveryPay end-of-day action (at the path the end-of-day reports read) is offered once an
		/// EveryPay processor is set up, and closes the period on each terminal: the terminal gets the
		/// status request with the shop id, and the close stops at the hidden line it is logged with.
		/// </summary>
		[Fact]
		public void TheEndOfDayActionIsOfferedWithAnEveryPayTerminalAndClosesThePeriodOnIt ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			Presentation.ICustomEndOfDayAction action = EndOfDayAction ("CashmaticEndOfDayAction");
			Assert.False (action.Available);

			using (var terminal = new Stubs.FakeFramedTerminal ()) {
				new PaymentProcessor { Name = "EveryPay", Enabled = true, TypeName = "EveryPay", PaymentTypeIds = new long [] { 2 }, SerialPort = terminal.PortSetting, LocationId = "7", TerminalId = "1172353" }.CommitChanges ();
				BusinessDomain.ReinitializePaymentProcessors ();
				Assert.True (action.Available);
				var progress = new System.Collections.Generic.List<double> ();
				action.Run (1, progress.Add);
				Assert.Equal (new [] { 0d }, progress);
				Assert.Equal ("107", FirstFrame (terminal));
			}
		}

		[Fact]
		public void ACardSlipIsLaidOutOnTheReceiptFormOfTheRegisteredFormTemplate ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			var slip = (Business.Documenting.DocumentBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("CustomerSlipPrinter"), true);
			slip.Date = new DateTime (2026, 12, 14, 10, 5, 0);
			foreach (var (member, value) in new [] { ("AuthCode", "A1B2C3"), ("Amount", "12.50"), ("CardNumber", "**** 4242") })
				slip.GetType ().GetProperty (member).SetValue (slip, value);

			Component.Documenting.Form form = Component.ComponentHelper.LoadForm (slip);
			var texts = new System.Collections.Generic.List<string> ();
			void Collect (Component.Documenting.FormObject item)
			{
				if (item is Component.Documenting.TextBox box && box.SourceField != null)
					texts.Add (Convert.ToString (box.BindableFields [box.SourceField]));
				if (item is Component.Documenting.FormDrawableContainer container)
					foreach (Component.Documenting.FormObject child in container.Children)
						Collect (child);
			}
			Collect (form);
			Assert.Equal ("PaymentReceipt", form.FormName);
			Assert.Contains ("A1B2C3", texts);
			Assert.Contains ("12.50", texts);
			Assert.Contains ("**** 4242", texts);
			Assert.Contains (BusinessDomain.GetFormattedDate (slip.Date), texts);
		}

		/// <summary>The mobile-money gateway's protocol as PaymentGatewayClient speaks it (the part behind the licence check).</summary>
		[Fact]
		public void TheMobileMoneyClientPushesThePaymentToThePhoneAndReadsTheCustomersAnswer ()
		{
			using (var gateway = new MobileMoneyGatewayStub (100)) {
				var settings = new PaymentProcessor { CommunicationKey = gateway.Url, MerchantId = "174379", MerchantKey = "key", TerminalId = "POS1", LocationId = "600000" }.GetParameters ();
				object client = Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("PaymentGatewayClient"), settings);
				Func<string, object [], string []> call = (method, args) => {
					object answer = client.GetType ().GetMethod (method).Invoke (client, args.Concat (new object [] { new System.Threading.ManualResetEvent (false), null }).ToArray ());
					return new [] { "ResponseCode", "CheckoutRequestId", "ResultCode", "MpesaReceiptNumber", "ErrorCode" }.Select (n => (string) answer.GetType ().GetProperty (n).GetValue (answer)).ToArray ();
				};

				string [] push = call ("ProcessSale", new object [] { "254700000001", 30m });
				Assert.Equal ("SUCCESS", push [0]);
				string [] paid = call ("ProcessReversal", new object [] { push [1] });
				Assert.Equal ("SUCCESS", paid [2]);
				Assert.NotEmpty (paid [3]);
				Assert.Equal (70, gateway.Wallets ["254700000001"]);

				string [] tooMuch = call ("ProcessReversal", new object [] { call ("ProcessSale", new object [] { "254700000001", 80m }) [1] });
				Assert.Equal (("INSUFFICIENT", 70d), (tooMuch [2], gateway.Wallets ["254700000001"]));
				Assert.Equal ("NOT_FOUND", call ("ProcessReversal", new object [] { push [1] }) [4]);
				Assert.Equal ("1", call ("ProcessSale", new object [] { string.Empty, 5m }) [0]);
			}
		}

		/// <summary>
		/// The card matching processor (PaymentProcessor2, behind its licence) lets the cashier pick
		/// the mobile-money payment the internal log holds for its token, leaving out the rows of
		/// another token and the stale ones, which it deletes.
		/// </summary>
		[Fact]
		public void TheCashierPicksTheMobileMoneyPaymentTheInternalLogHoldsForTheProcessorsToken ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");

			string Row (string token, double amount, DateTime time, string number) =>
				"ChooseMobileMoneyPayment" + token + "Transakcja ruńӣɟӥٿڃٿpencil:" + token + amount.ToString (System.Globalization.CultureInfo.InvariantCulture) +
				"پāʒҥϯ" + time.ToString ("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "پذʒҥϯ" + number + "پشʒҥϯid" + number + "پشʒҥϯ0888" + number + "٨";
			foreach (string row in new [] { Row ("T1", 12.5, DateTime.Now.AddSeconds (-5), "A1"), Row ("T2", 12.5, DateTime.Now, "B1"), Row ("T1", 12.5, DateTime.Now.AddMinutes (-11), "A0") })
				Business.EventLog.InternalLogEntry.AddNew (row);
			PaymentProcessorParametersCollection parameters = new PaymentProcessor { CommunicationKey = "T1" }.GetParameters ();
			ChooseEditTests.AnswerNext (d => {
				Gtk.Button [] buttons = ChooseEditTests.Find<Gtk.Table> (d, "tblPayments").Children.OfType<Gtk.Button> ().ToArray ();
				Assert.Single (buttons).Click ();
			});
			object dialog = Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("MobileMoneyPaymentDialog"), parameters, new Payment { Quantity = 12.5 }, new System.Collections.Generic.HashSet<long> ());
			using ((IDisposable) dialog) {
				Assert.Equal (Gtk.ResponseType.Ok, ((Presentation.Dialogs.DialogBase) dialog).Run ());
				object picked = dialog.GetType ().GetMethod ("GetSelectedEntry").Invoke (dialog, null);
				Assert.Equal (("A1", 12.5), ((string) picked.GetType ().GetMethod ("GetCode").Invoke (picked, null), (double) picked.GetType ().GetMethod ("GetAmount").Invoke (picked, null)));
			}
			Assert.Equal (2, Business.EventLog.InternalLogEntry.GetAll ("ChooseMobileMoneyPayment").Count);
		}

		/// <summary>
		/// A card payment paired with the internal log's entry (LOGID|entry|code) is, once saved,
		/// marked fiscal with its code by the card matching processor, which deletes that entry.
		/// </summary>
		[Fact]
		public void ASavedCardPaymentPairedWithALogEntryIsMarkedFiscalAndItsEntryDeleted ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			Business.EventLog.InternalLogEntry.AddNew ("ChooseMobileMoneyPaymentT1");
			long entry = Business.EventLog.InternalLogEntry.GetAll ("ChooseMobileMoneyPayment").Single ().Id;
			new PaymentProcessor { Name = "Pos", Enabled = true, TypeName = "Pos", PaymentTypeIds = new long [] { 2 } }.CommitChanges ();
			var sale = new Business.Operations.Sale ();
			new Payment (sale, PaymentMode.Paid) { TypeId = 2, Quantity = 5, TransactionNumber = "LOGID|" + entry + "|A1" }.CommitChanges ();

			Assert.Equal ("FISCAL|A1", Payment.GetForOperation (sale, PaymentMode.Paid).Single ().TransactionNumber);
			Assert.Empty (Business.EventLog.InternalLogEntry.GetAll ("ChooseMobileMoneyPayment"));
		}

		/// <summary>The one frame the terminal got, once its line has been read (the processor does not wait for its answer).</summary>
		/// <summary>The end-of-day action of that class, as the end-of-day report reads it.</summary>
		static Presentation.ICustomEndOfDayAction EndOfDayAction (string name)
		{
			return Mono.Addins.AddinManager.GetExtensionObjects<Presentation.ICustomEndOfDayAction> ("/Warehouse/EndOfDayReport/Custom").Single (a => a.GetType ().Name == name);
		}

		static string FirstFrame (Stubs.FakeFramedTerminal terminal)
		{
			System.Threading.SpinWait.SpinUntil (() => terminal.Frames.Length > 0, 10000);
			return System.Text.Encoding.ASCII.GetString (Assert.Single (terminal.Frames));
		}

		/// <summary>A processor that refuses the card payments (type 2) of <c>limit</c> or more, and notes the saved payments.</summary>
		sealed class CardOnlyUnder : PaymentProcessorBase
		{
			readonly double limit;
			public readonly System.Collections.Generic.List<long> Committed = new System.Collections.Generic.List<long> ();

			public CardOnlyUnder (double limit)
			{
				this.limit = limit;
			}

			public override string TypeName => "CardOnlyUnder";

			public override PaymentProcessorResult ProcessPayment (Payment payment)
			{
				if (payment.TypeId != 2)
					return PaymentProcessorResult.NotProcessed;
				return payment.Quantity < limit ? PaymentProcessorResult.Success : PaymentProcessorResult.Failed;
			}

			public override PaymentProcessorResult PaymentCommitted (Payment payment)
			{
				Committed.Add (payment.Id);
				return PaymentProcessorResult.Success;
			}
		}

		sealed class WarningCounter : PaymentUIController
		{
			public int LicenceWarnings, Prompts;

			public override void DisplayLicenseLimitationWarning (Func<string> message)
			{
				LicenceWarnings++;
			}

			public override PaymentProcessorResult ShowPromptAndWait (Payment payment, Action<System.Threading.ManualResetEvent, Action<bool>> wait, bool useOriginalQuantities = false, bool showQRPaymentImmediately = true, BasePaymentType qrPaymentType = BasePaymentType.Card, int qrIdxCount = 0)
			{
				Prompts++;
				return base.ShowPromptAndWait (payment, wait, useOriginalQuantities, showQRPaymentImmediately, qrPaymentType, qrIdxCount);
			}
		}
	}
}
