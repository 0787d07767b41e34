using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// Each payment type's own holding account.
    ///
    /// Each pay type names its own account, one to one. A type with no row is unchanged,
    /// and an empty table behaves exactly as it did before.
    /// </summary>
    public sealed class PaymentTypeAccounts
    {
        /// <summary>pay type id -> account id</summary>
        readonly Dictionary<long, long> byPaymentType = new Dictionary<long, long>();

        public bool IsEmpty => byPaymentType.Count == 0;

        public int Count => byPaymentType.Count;

        public static PaymentTypeAccounts Load()
        {
            return For(BusinessDomain.DataAccessProvider.GetPaymentTypeAccounts()
                .Select(row => (row.PaymentTypeId, row.AccountId)));
        }

        /// <summary>Read the mapping, degrading to empty. It runs at every report open and must
        /// never be a reason a report fails to open.</summary>
        public static PaymentTypeAccounts LoadSafe()
        {
            try { return Load(); }
            catch { return new PaymentTypeAccounts(); }
        }

        /// <summary>The account a payment type's cash lands on, or the caller's account when this
        /// pay type has none of its own.</summary>
        public long Resolve(long paymentTypeId, long ruleAccountId)
        {
            // A non-positive id means the document has no pay type, so the caller's account
            // stands.
            if (byPaymentType.Count == 0 || paymentTypeId <= 0) return ruleAccountId;
            return byPaymentType.TryGetValue(paymentTypeId, out var accountId) ? accountId : ruleAccountId;
        }

        public static PaymentTypeAccounts For(IEnumerable<(long paymentTypeId, long accountId)> rows)
        {
            var accounts = new PaymentTypeAccounts();

            foreach (var (paymentTypeId, accountId) in rows ?? Enumerable.Empty<(long, long)>())
            {
                // A row missing either id is skipped, so a type never resolves to account zero.
                // When the same type appears twice, the later row wins.
                if (paymentTypeId > 0 && accountId > 0)
                    accounts.byPaymentType[paymentTypeId] = accountId;
            }

            return accounts;
        }
    }
}
