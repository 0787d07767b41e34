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

		/// <summary>
		/// Whether the logged in user may see the account's payments: this version keeps no rights
		/// per account (restrictions go by the user's level, UserRestriction), so every account that
		/// exists is open, and so is a payment kept in none (0).
		/// </summary>
		public static bool CanUserView (long paymentAccountId)
		{
			return paymentAccountId <= 0 || table.GetById (paymentAccountId) != null;
		}

		/// <summary>The accounts the logged in user may see: every one (see CanUserView).</summary>
		public static List<PaymentAccount> GetAllowedToView ()
		{
			return table.GetAll ();
		}

		/// <summary>The accounts by their ids for a report's filter, after the entry (-1) that lets every account through.</summary>
		public static KeyValuePair<long, string> [] GetAllFilters ()
		{
			return new [] { new KeyValuePair<long, string> (-1, Translator.GetString ("All")) }.Concat (GetAllPairs ()).ToArray ();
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
