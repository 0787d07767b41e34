using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	/// <summary>
	/// A cash book that payments are kept in (a till, a safe, a bank account): its payments'
	/// Payment.PaymentAccountId names it.
	/// </summary>
	public class PaymentAccount : IIdentifiableEntity
	{
		private static readonly EntityTable<PaymentAccount> table = new EntityTable<PaymentAccount> ("paymentaccounts", "Name");

		/// <summary>The first account, the till that cash of no other account is kept in.</summary>
		public const long Cash = 1;

		public long Id { get; set; } = -1;
		public string Name { get; set; } = string.Empty;

		public PaymentAccount CommitChanges ()
		{
			table.Save (this);
			return this;
		}

		/// <summary>The accounts by their ids, with their names.</summary>
		public static KeyValuePair<long, string> [] GetAllPairs ()
		{
			return table.GetAll ().Select (account => new KeyValuePair<long, string> (account.Id, account.Name)).ToArray ();
		}

		/// <summary>The money of the payment type in the account now: what was paid in less what was paid out.</summary>
		public static double GetCurrentBalance (long paymentAccountId, long paymentTypeId)
		{
			return BusinessDomain.DataAccessProvider.GetPaymentAccountBalance (paymentAccountId, paymentTypeId);
		}
	}
}
