namespace Warehouse.Business.Entities
{
	/// <summary>
	/// What money of a cash book entry type is: an expense or an income, and of which kind.
	/// </summary>
	public enum TurnoverType
	{
		Unknown,
		Expense,
		ExpensePurchase,
		ExpenseConsumation,
		ExpenseSalary,
		ExpenseRent,
		ExpenseFuel,
		Income,
		IncomeSale,
		IncomeDeposit,
		Sale,
		Purchase,
		ReservationAdvance,
		SaleTip,
		RetailTrade,
		CreditNote,
		DebitNote,
		PurchaseReturn,
		/// <summary>Money in and out under the names the period closing gives them.</summary>
		Incoming = Income,
		Outgoing = Expense
	}

	/// <summary>Which way the money of a cash book entry goes: into the register (Income, Credit) or out of it (Outgo, Debit).</summary>
	public enum TurnoverDirection
	{
		Income,
		Outgo,
		Debit,
		Credit
	}

	public static class TurnoverTypeExtensions
	{
		extension (TurnoverType)
		{
			/// <summary>The kinds of cash book money, for a report's filter, after the entry (-1) that lets every kind through.</summary>
			public static KeyValuePair<long, string> [] GetAllFilters () =>
				new [] { new KeyValuePair<long, string> (-1, Translator.GetString ("All")) }
					.Concat (CashbookType.GetAllBaseTypePairs ().Select (type => new KeyValuePair<long, string> (type.Key, type.Value))).ToArray ();
		}
	}
}
