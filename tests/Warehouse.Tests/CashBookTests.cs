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
				var perAccount = PaymentAccountSummary.GetAll (true, false, false, false).OrderBy (s => s.PaymentAccountId).ToList ();
				Assert.Equal (new [] { (1L, 80.0, 0.0, 80.0), (2L, 0.0, 20.0, -20.0) }, perAccount.Select (s => (s.PaymentAccountId, s.Income, s.Expense, s.Balance)));
				Assert.Equal (new [] { "", "Rent" }, PaymentAccountSummary.GetAll (false, true, false, false).Select (s => s.TurnoverTypeName).OrderBy (n => n));
				Assert.Equal (60, PaymentAccountSummary.GetAll (false, false, false, false).Single ().Balance);
			}
		}

		/// <summary>
		/// The credit cash order dialog loads its layout and counted-money panel, then reads the issuer's
		/// details from 015's settings, which are left out of the add-ins' settings because loading them
		/// stops at a hidden string (LastTransformationSourceType): there it stops.
		/// </summary>
		[Fact]
		public void TheCreditCashOrderDialogStopsAtTheAddinSettingsThatAHiddenStringKeepsOut ()
		{
			Application.Init ();
			using var business = new BusinessTests ();
			BusinessTests.ConnectNewDatabase ("SQLite");
			var entry = new CashBookEntry { Id = 7, Description = "Advance", Amount = 12.5 };
			var error = Assert.Throws<TargetInvocationException> (() => Activator.CreateInstance (program.GetType ("CreditCashOrderDialog"), entry));
			Assert.IsType<System.Collections.Generic.KeyNotFoundException> (error.InnerException);
			Assert.Contains ("CreditCashOrderDialog.InitializeForm", error.InnerException.StackTrace);
			Assert.False (BusinessDomain.AppConfiguration.Addins.ContainsKey (typeof (AdvancedOperations.Business.Configuration)));
		}
	}
}
