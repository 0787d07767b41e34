using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Gtk;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Presentation.Reporting;
using Xunit;

namespace Warehouse.Tests
{
	/// <summary>
	/// 025's cash book page: its payments list under its filters with the balance before their dates,
	/// the list as a table for its print and export, its filters in words, and the page itself, which
	/// stops at its first field's hidden list name.
	/// </summary>
	[Collection ("ModulesDatabase")]
	public class CashbookFormTests : UnlicensedTests
	{
		[Theory, MemberData (nameof (BusinessTests.Providers), MemberType = typeof (BusinessTests))]
		public void ThePaymentsListTakesItsFiltersAndTheBalanceBeforeTheirFirstDate (string kind)
		{
			using (new BusinessTests ()) {
				if (!BusinessTests.ConnectNewDatabase (kind))
					return;
				DateTime today = BusinessDomain.Today;
				new Payment { PaymentAccountId = 1, Quantity = 100, Date = today.AddDays (-10) }.CommitChanges ();
				new Payment { PaymentAccountId = 1, Quantity = 30, Sign = -1, Date = today.AddDays (-5), Description = "Rent" }.CommitChanges ();
				Payment takings = new Payment { PaymentAccountId = 1, Quantity = 50, Date = today, Description = "Takings" }.CommitChanges ();
				new Payment { PaymentAccountId = 2, Quantity = 7, Date = today }.CommitChanges ();
				new Payment { PaymentAccountId = 1, Quantity = 99, Mode = PaymentMode.Due, Date = today }.CommitChanges ();
				var query = new DataQuery (new DataFilter (DataFilterLogic.Equal, DataField.PaymentAccountId).SetValues (1L),
					new DataFilter (DataFilterLogic.Between, DataField.DocumentDate).SetValues (today.AddDays (-6), today));

				var payments = Payment.GetAll (query);
				Assert.Equal (new [] { "Rent", "Takings" }, payments.Select (p => p.Description).OrderBy (d => d));
				Assert.Equal ((50.0, 30.0), (payments.Sum (p => p.Income), payments.Sum (p => p.Expense)));
				Assert.Equal (100, BusinessDomain.DataAccessProvider.GetPaymentBalanceBeforeDate (today.AddDays (-6), query));

				takings.Delete ();
				Assert.Equal (new [] { "Rent" }, Payment.GetAll (query).Select (p => p.Description));
			}
		}

		[Fact]
		public void TheListIsATableOfItsValuesOrTextsWithItsFooterAsTheLastRow ()
		{
			Application.Init ();
			var controller = new ColumnController ();
			controller.Add (new Column ("Description", "Description", 1.0));
			controller.Add (new Column ("Hidden", "Sign", 1.0) { Visible = false });
			controller.Add (new Column ("Income", new CellTextCurrency ("Income", PriceType.Income), 1.0) { FooterText = "Total", FooterValue = 80.0 });
			var list = new ListView { ColumnController = controller, FooterVisible = true };
			list.Model = new List<Payment> { new Payment { Quantity = 30, Description = "Rent" }, new Payment { Quantity = 50, Description = "Takings" } };

			DataTable values = list.ToDataTable (false);
			Assert.Equal (new [] { ("Description", typeof (string)), ("Income", typeof (double)) }, values.Columns.Cast<DataColumn> ().Select (c => (c.ColumnName, c.DataType)));
			Assert.Equal (new object [] { "Rent", 30.0, DBNull.Value, 80.0 }, new [] { values.Rows [0] [0], values.Rows [0] [1], values.Rows [2] [0], values.Rows [2] [1] });
			DataTable texts = list.ToDataTable (true);
			Assert.Equal (typeof (string), texts.Columns [1].DataType);
			Assert.Equal ("Total", texts.Rows [2] [1]);
		}

		[Fact]
		public void AChosenFilterIsToldInWordsUnderItsLabel ()
		{
			Application.Init ();
			var filter = new ReportFilterChoose<long> (false, false, new [] { new KeyValuePair<long, string> (-1, "All"), new KeyValuePair<long, string> (3, "Till") },
				DataFilterLabel.PaymentCashBox, DataField.PaymentAccountId) { InvalidValue = -1 };
			filter.SetDataFilter (new DataFilter (DataField.PaymentAccountId).SetValues (3L));

			Assert.True (filter.GetDataFilter ().IsValid);
			Assert.Equal ("Payment cash box", filter.GetFilterLabel ());
			Assert.Contains ("Till", filter.GetExplanation ());
		}

		[Fact]
		public void ThePageStopsAtItsFirstFieldsHiddenListName ()
		{
			Application.Init ();
			using var business = new BusinessTests ();
			BusinessTests.ConnectNewDatabase ("SQLite");
			Type page = typeof (BusinessDomain).Assembly.GetType ("CashbookForm");
			var error = Assert.Throws<TargetInvocationException> (() => Activator.CreateInstance (page, true));
			Assert.Contains ("StringResolver", error.InnerException.StackTrace);
			Assert.Contains ("CashbookForm..ctor", error.InnerException.StackTrace);
		}
	}
}
