using System;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.AdvancedOperations.Business.Entities;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's cash book: payments kept in payment accounts under turnover types and summed per account by
	/// 015's PaymentModels, and the credit cash order dialog with its counted-money panel.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class CashBookTests : UnlicensedTests
	{
		static readonly Assembly program = typeof (BusinessDomain).Assembly;

		[Theory, MemberData (nameof (BusinessTests.Providers), MemberType = typeof (BusinessTests))]
		public void PaymentsAreSummedPerAccountAndTurnoverTypeAsTheFlagsAsk (string kind)
		{
			using (new BusinessTests ()) {
				if (!BusinessTests.ConnectNewDatabase (kind))
					return;
				CashbookType rent = new CashbookType { Name = "Rent" }.CommitChanges ();
				Payment paid = new Payment { PaymentAccountId = 1, TurnoverTypeId = rent.Id, Quantity = 30, Description = "Rent of May" }.CommitChanges ();
				new Payment { PaymentAccountId = 1, Quantity = 50 }.CommitChanges ();
				new Payment { PaymentAccountId = 2, Quantity = 20, Sign = -1 }.CommitChanges ();
				new Payment { PaymentAccountId = 2, Quantity = 99, Mode = PaymentMode.Due }.CommitChanges ();

				Payment loaded = Payment.GetById (paid.Id);
				Assert.Equal (("Rent of May", 1L, rent.Id), (loaded.Description, loaded.PaymentAccountId, loaded.TurnoverTypeId));
				// a payment takes the sign of its turnover type's kind: out for an expense, in for an income
				Assert.Equal ((-1, 1), (loaded.TurnoverType.DefaultPaymentSign, new CashbookType { BaseType = TurnoverType.IncomeSale }.DefaultPaymentSign));
				var perAccount = PaymentAccountSummary.GetAll (true, false, false, false).OrderBy (s => s.PaymentAccountId).ToList ();
				Assert.Equal (new [] { (1L, 80.0, 0.0, 80.0), (2L, 0.0, 20.0, -20.0) }, perAccount.Select (s => (s.PaymentAccountId, s.Income, s.Expense, s.Balance)));
				Assert.Equal (new [] { "", "Rent" }, PaymentAccountSummary.GetAll (false, true, false, false).Select (s => s.TurnoverTypeName).OrderBy (n => n));
				Assert.Equal (60, PaymentAccountSummary.GetAll (false, false, false, false).Single ().Balance);
			}
		}

		[Theory, MemberData (nameof (BusinessTests.Providers), MemberType = typeof (BusinessTests))]
		public void ATransferTakesTheMoneyOutOfOneAccountIntoTheOther (string kind)
		{
			using (new BusinessTests ()) {
				if (!BusinessTests.ConnectNewDatabase (kind))
					return;
				PaymentAccount till = new PaymentAccount { Name = "Till" }.CommitChanges ();
				PaymentAccount safe = new PaymentAccount { Name = "Safe" }.CommitChanges ();
				new Payment { PaymentAccountId = till.Id, Quantity = 100, Description = "Takings" }.CommitChanges ();
				new Payment { PaymentAccountId = till.Id, Quantity = 40, Sign = -1, Mode = PaymentMode.TransferCashBook, Description = "To the safe" }.CommitChanges ();
				new Payment { PaymentAccountId = safe.Id, Quantity = 40, Sign = 1, Mode = PaymentMode.TransferCashBook, Description = "To the safe" }.CommitChanges ();
				new Payment { PaymentAccountId = safe.Id, TypeId = 2, Quantity = 7 }.CommitChanges ();

				Assert.Equal (new [] { "Till", "Safe" }, PaymentAccount.GetAllPairs ().Select (p => p.Value));
				Assert.Equal ((60.0, 40.0), (PaymentAccount.GetCurrentBalance (till.Id, 1), PaymentAccount.GetCurrentBalance (safe.Id, 1)));
				Assert.Equal (new [] { "To the safe", "Takings" }, Payment.GetRecentDescriptions ());
			}
		}

		/// <summary>
		/// The money audit dialog stops at its layout's hidden name. The credit cash order and transfer dialogs
		/// and the cash book payment dialog load their layouts, the counted-money panel and the payment types and accounts, then read 015's settings, which are left out of
		/// the add-ins' settings because loading them stops at a hidden string (LastTransformationSourceType):
		/// there they stop.
		/// </summary>
		[Fact]
		public void TheCashDialogsStopAtTheAddinSettingsThatAHiddenStringKeepsOut ()
		{
			Application.Init ();
			using var business = new BusinessTests ();
			BusinessTests.ConnectNewDatabase ("SQLite");
			foreach (var (type, args) in new [] { ("CreditCashOrderDialog", new object [] { new CashBookEntry { Id = 7, Description = "Advance", Amount = 12.5 } }), ("Warehouse.AdvancedOperations.CashBookTransferDialog", new object [0]), ("NewMoneyAuditDialog", new object [0]), ("CashBookPaymentDialog", new object [0]) }) {
				var error = Assert.Throws<TargetInvocationException> (() => Activator.CreateInstance (program.GetType (type), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null));
				Assert.Contains (type + ".InitializeForm", error.InnerException.StackTrace);
				// the money audit's layout is named by a hidden string, so it stops before its layout
				if (type == "NewMoneyAuditDialog")
					Assert.Contains ("StringResolver", error.InnerException.StackTrace);
				else
					Assert.True (error.InnerException is System.Collections.Generic.KeyNotFoundException, error.InnerException.ToString ());
			}
			Assert.False (BusinessDomain.AppConfiguration.Addins.ContainsKey (typeof (AdvancedOperations.Business.Configuration)));
		}
	}
}
