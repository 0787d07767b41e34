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
		public void WithoutALicenceTheProcessorsLetThePaymentPassAndWarnOnce ()
		{
			database = PresentationTests.ConnectNewDatabase ("payments");
			var prompt = (PaymentProcessorBase) Activator.CreateInstance (typeof (BusinessDomain).Assembly.GetType ("PromptPaymentProcessor"), true);
			prompt.Connect (new PaymentProcessor { PaymentTypeIds = new long [] { 2 } }.GetParameters ());
			var controller = new WarningCounter ();
			PaymentUIController.Controller = controller;
			try {
				var payment = new Payment { OperationType = OperationType.Sale, TypeId = 2, Quantity = 5 };
				Assert.Equal (PaymentProcessorResult.OK, prompt.ProcessPayment (payment));
				Assert.Equal (PaymentProcessorResult.OK, prompt.ProcessPayment (payment));
				Assert.Equal (1, controller.LicenceWarnings);
				Assert.Equal (0, controller.Prompts);
				Assert.Null (payment.TransactionNumber);
			} finally {
				PaymentUIController.Controller = new PaymentUIController ();
				typeof (BusinessDomain).Assembly.GetType ("LicensedProcessorBase").GetMethod ("SetLimitWarningShown").Invoke (null, new object [] { false });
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
