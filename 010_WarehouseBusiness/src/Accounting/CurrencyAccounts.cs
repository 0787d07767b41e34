using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// The accounts money in a currency is really held in: for a currency, the account a posting
    /// rule books money to is carried in another account instead.
    ///
    /// The mapping is loaded next to the rules, the engine consults it where it places a line,
    /// and an empty map changes nothing at all.
    ///
    /// Replacement, never addition: an account keeps the meaning it has in the chart.
    /// </summary>
    public sealed class CurrencyAccounts
    {
        // currencyId → (the account the book posts money to → the account it is really held in)
        readonly Dictionary<long, Dictionary<long, long>> byCurrency = new Dictionary<long, Dictionary<long, long>>();

        /// <summary>
        /// True when no currency has a pair, which is the state Resolve treats as booking every
        /// line in place.
        /// </summary>
        public bool IsEmpty { get { return byCurrency.Count == 0; } }
        /// <summary>
        /// Counts the account pairs across all currencies, not the currencies themselves.
        /// </summary>
        public int Count { get { return byCurrency.Sum(pair => pair.Value.Count); } }

        public static CurrencyAccounts Load()
        {
            var map = new CurrencyAccounts();
            foreach (var row in BusinessDomain.DataAccessProvider.GetCurrencyAccounts())
            {
                // Rows with a non-positive currency or account id are dropped, since none of them
                // could ever be matched by Resolve.
                if (row.CurrencyId <= 0 || row.FromAccountId <= 0 || row.ToAccountId <= 0) continue;
                Dictionary<long, long> pairs;
                if (!map.byCurrency.TryGetValue(row.CurrencyId, out pairs))
                    map.byCurrency[row.CurrencyId] = pairs = new Dictionary<long, long>();
                // A duplicate row for the same currency and account overwrites the earlier one, so
                // the last row read wins.
                pairs[row.FromAccountId] = row.ToAccountId;
            }
            return map;
        }

        public static CurrencyAccounts LoadSafe()
        {
            // Posting that cannot read the mapping falls back to booking in place rather than blocking.
            try { return Load(); } catch { return new CurrencyAccounts(); }
        }

        /// <summary>The account a line is carried in; <paramref name="ruleAccountId"/> when the
        /// map has nothing to say about this currency and account.</summary>
        public long Resolve(long currencyId, long ruleAccountId)
        {
            // A non-positive currency id never maps, so a line with no currency keeps the rule's
            // own account.
            if (byCurrency.Count == 0 || currencyId <= 0) return ruleAccountId;
            Dictionary<long, long> pairs;
            if (!byCurrency.TryGetValue(currencyId, out pairs)) return ruleAccountId;
            long held;
            // Only a pair stored for this currency replaces the account; the same account under
            // another currency stays as it is.
            return pairs.TryGetValue(ruleAccountId, out held) ? held : ruleAccountId;
        }

        /// <summary>An in-memory mapping, for the posting tests.</summary>
        public static CurrencyAccounts For(IEnumerable<System.ValueTuple<long, long, long>> rows)
        {
            var map = new CurrencyAccounts();
            foreach (var row in rows ?? Enumerable.Empty<System.ValueTuple<long, long, long>>())
            {
                // Item1 is the currency, Item2 the account posted to and Item3 the account held
                // in, filtered and overwritten the same way as in Load.
                if (row.Item1 <= 0 || row.Item2 <= 0 || row.Item3 <= 0) continue;
                Dictionary<long, long> pairs;
                if (!map.byCurrency.TryGetValue(row.Item1, out pairs))
                    map.byCurrency[row.Item1] = pairs = new Dictionary<long, long>();
                pairs[row.Item2] = row.Item3;
            }
            return map;
        }
    }
}
