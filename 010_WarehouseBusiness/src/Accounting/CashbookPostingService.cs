using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// Posts cash-book movements to the journal.
    ///
    /// Each cash-book line resolves to one journal entry. The entry's direction comes from the
    /// sign the movement carries: a positive sign draws cash in, a negative one pays it out.
    /// </summary>
    /// <remarks>
    /// Plan works out the lines of the boxed transaction without touching it: debit cash, credit the
    /// account the matching cash-book type is mapped to.
    /// Only manual lines are posted. A transfer between cash registers is posted from its outgoing leg,
    /// moving the amount from one register account to the other.
    /// </remarks>
    public class CashbookPostingService
    {
        /// <summary>
        /// Counters for one posting run. Each processed row raises exactly one of Posted, Skipped,
        /// Unmapped or ClosedPeriod, and Removed counts orphaned entries deleted.
        /// </summary>
        public sealed class Result
        {
            public int Posted { get; set; }
            public int Skipped { get; set; }
            public int Unmapped { get; set; }
            public int Removed { get; set; }

            /// <summary>Rows that belong to a closed or locked period. They are counted, not silently dropped.</summary>
            public int ClosedPeriod { get; set; }
        }

        /// <summary>
        /// Why Plan returned no legs. A transfer that does post still reports None.
        /// </summary>
        public enum Skip
        {
            None,
            NotManual,
            Transfer,
            NoType,
            TypeUnmapped,
            NoCashRule,
            ZeroAmount
        }

        /// <summary>
        /// The two-sided entry for one boxed transaction: debit cash, credit the account its
        /// movement kind is mapped to. Pure — exposed for tests.
        ///
        /// Returns an empty list when there is nothing to post; <paramref name="skip"/> says why.
        /// </summary>
        public static List<(long AcctId, double DebitAmount, double CreditAmount)> Plan(
            CashbookEntryRow entry,
            IDictionary<long, CashbookTypeAccount> typeMap,
            long cashAccountId,
            out Skip skip)
        {
            return Plan(entry, typeMap, cashAccountId, null, out skip);
        }

        /// <summary>
        /// As the overload without registers, with each location's own register. The movement is
        /// settled against the account its location's till is mapped to, falling back to the
        /// shop-wide cash account when the location has none of its own.
        /// </summary>
        public static List<(long AcctId, double DebitAmount, double CreditAmount)> Plan(
            CashbookEntryRow entry,
            IDictionary<long, CashbookTypeAccount> typeMap,
            long cashAccountId,
            IDictionary<long, long> locationAccounts,
            out Skip skip)
        {
            var legs = new List<(long AcctId, double DebitAmount, double CreditAmount)>();
            skip = Skip.None;

            // A null row is reported as NotManual, so callers count it among the skipped rows.
            if (entry == null)
            {
                skip = Skip.NotManual;
                return legs;
            }

            if (entry.IsTransfer)
            {
                skip = Skip.Transfer;

                // Only the outgoing leg of a transfer is posted; it names the destination location,
                // so the single entry moves the amount between both registers.
                if (entry.Sign >= 0 || entry.ReferenceLocationId <= 0
                    || Math.Abs(entry.Amount) < 0.005)
                    return legs;

                long outRegister = RegisterAccount(entry.LocationId, locationAccounts, cashAccountId);
                long inRegister = RegisterAccount(entry.ReferenceLocationId, locationAccounts, cashAccountId);

                // One shared till is the common configuration: the registers then agree and
                // there is genuinely nothing to move.
                if (outRegister <= 0 || inRegister <= 0 || outRegister == inRegister)
                    return legs;

                // Rounded to cents so both legs balance exactly; for example -12.345 posts 12.35
                // on each side.
                double amount = Math.Round(Math.Abs(entry.Amount), 2);
                // The receiving register is debited and the sending register is credited.
                legs.Add((inRegister, amount, 0));
                legs.Add((outRegister, 0, amount));
                skip = Skip.None;
                return legs;
            }

            // Transfers are handled above, so IsManual is tested only for ordinary movements.
            if (!entry.IsManual)
            {
                skip = Skip.NotManual;
                return legs;
            }

            // Below 0.005 the rounded amount would be 0.00, which would give an entry of empty
            // legs.
            if (Math.Abs(entry.Amount) < 0.005)
            {
                skip = Skip.ZeroAmount;
                return legs;
            }

            long typeKey = TypeKey(entry);
            if (typeKey <= 0)
            {
                skip = Skip.NoType;
                return legs;
            }

            CashbookTypeAccount map;
            // A mapping whose AccountId is zero or negative counts as unmapped, the same as one
            // that is absent.
            if (typeMap == null || !typeMap.TryGetValue(typeKey, out map) || map.AccountId <= 0)
            {
                skip = Skip.TypeUnmapped;
                return legs;
            }

            // Replaces the shop-wide account with the location's till where one is mapped; it
            // stays the shop-wide account otherwise.
            cashAccountId = RegisterAccount(entry.LocationId, locationAccounts, cashAccountId);
            if (cashAccountId <= 0)
            {
                skip = Skip.NoCashRule;
                return legs;
            }

            // Sign is the movement direction: +1 for a received payment and -1 for one made.
            double value = Math.Round(Math.Abs(entry.Amount), 2);

            // A zero sign posts like a receipt: cash is debited and the mapped account is
            // credited.
            if (entry.Sign >= 0)
            {
                legs.Add((cashAccountId, value, 0));
                legs.Add((map.AccountId, 0, value));
            }
            else
            {
                // For a payment the sides swap: the mapped account is debited and cash is
                // credited.
                legs.Add((map.AccountId, value, 0));
                legs.Add((cashAccountId, 0, value));
            }

            return legs;
        }

        /// <summary>
        /// Resolves the account a transaction settles at: the till of the location it belongs to,
        /// or the shop-wide cash account where that location has no register of its own.
        /// </summary>
        static long RegisterAccount(long locationId, IDictionary<long, long> locationAccounts, long cashAccountId)
        {
            long acct;
            // Entries that are missing, a location of zero or less, and account ids of zero or
            // less all fall back to the shop-wide account.
            if (locationAccounts != null && locationId > 0
                && locationAccounts.TryGetValue(locationId, out acct) && acct > 0)
                return acct;

            return cashAccountId;
        }

        /// <summary>
        /// The key a cash-book line is mapped by: its own type where it has one, otherwise its base type.
        /// </summary>
        public static long TypeKey(CashbookEntryRow entry)
        {
            if (entry == null) return 0;
            // A TypeId of zero or less defers to BaseType. When both are zero or less the key is 0
            // and Plan reports NoType.
            return entry.TypeId > 0 ? entry.TypeId : entry.BaseType;
        }

        /// <summary>
        /// The shop's cash account: the debit account of the first active cash-book posting rule.
        /// 0 when no rule names one.
        /// </summary>
        public static long CashAccountId()
        {
            // Yields 0 when no rule is both active and on the debit leg, and every movement then
            // skips as NoCashRule unless its location has a register.
            return PostingRule.GetForOperType(9018)
                .Where(rule => rule.IsActive && rule.Leg == PostingLeg.Debit)
                .Select(rule => rule.AccountId)
                .FirstOrDefault();
        }

        /// <summary>
        /// Cash-book types mapped to accounts, keyed by type id. When one type is mapped more than
        /// once, the first row returned wins.
        /// </summary>
        public static Dictionary<long, CashbookTypeAccount> TypeMap()
        {
            return BusinessDomain.DataAccessProvider
                .GetCashbookTypeAccounts()
                .GroupBy(t => t.CashbookTypeId)
                .ToDictionary(g => g.Key, g => g.First());
        }

        /// <summary>
        /// Each location's cash register account, keyed by location.
        ///
        /// The location's own register is used where one is mapped; a location without one is routed
        /// through the payment types registered to it in the current profile. A location with no
        /// register of either kind returns no entry and falls back to the single shop-wide cash account.
        /// </summary>
        public static Dictionary<long, long> LocationMap()
        {
            Dictionary<long, long> accounts;
            try
            {
                // Only the first row per location is kept. Rows with non-positive ids are ignored.
                accounts = BusinessDomain.DataAccessProvider.GetLocationAccounts()
                    .Where(row => row.LocationId > 0 && row.AccountId > 0)
                    .GroupBy(row => row.LocationId)
                    .ToDictionary(g => g.Key, g => g.First().AccountId);
            }
            catch
            {
                // A failed read leaves every location without its own register, so everything
                // falls back to the shop-wide cash account.
                accounts = new Dictionary<long, long>();
            }

            Dictionary<long, long> typeAccounts;
            try
            {
                typeAccounts = BusinessDomain.DataAccessProvider.GetPaymentTypeAccounts()
                    .Where(row => row.PaymentTypeId > 0 && row.AccountId > 0)
                    .GroupBy(row => row.PaymentTypeId)
                    .ToDictionary(g => g.Key, g => g.First().AccountId);
            }
            catch
            {
                // With no payment-type accounts, no location can be routed, and only direct
                // registers apply.
                typeAccounts = new Dictionary<long, long>();
            }

            var profile = ShiftSettingsGlobalDB.CurrentProfile(false);
            return WithRoutedRegisters(accounts, profile.PaymentsTypeCashBookEntity, typeAccounts);
        }

        /// <summary>
        /// Fills each location that has no register of its own from the account of the payment type
        /// registered against it.
        ///
        /// Touches neither the database nor the configured settings, so it is unit-testable with
        /// in-memory dictionaries.
        /// </summary>
        public static Dictionary<long, long> WithRoutedRegisters(IDictionary<long, long> registerAccounts,
            IDictionary<long, long> typeToRegister, IDictionary<long, long> typeAccounts)
        {
            // Copied so the caller's dictionary is never modified.
            var result = registerAccounts == null
                ? new Dictionary<long, long>()
                : new Dictionary<long, long>(registerAccounts);

            if (typeToRegister == null || typeAccounts == null)
                return result;

            // Several payment types registered at one location with different accounts is a genuine
            // ambiguity rather than an error: that location is then routed by none of them rather
            // than by whichever happens to be first.
            var mapped = typeToRegister
                .Where(route => route.Value > 0 && !result.ContainsKey(route.Value))
                .Select(route => typeAccounts.TryGetValue(route.Key, out long acct)
                    ? (Register: route.Value, Acct: acct) : (Register: route.Value, Acct: 0L))
                .Where(pair => pair.Acct > 0)
                .GroupBy(pair => pair.Register);

            foreach (var grp in mapped)
            {
                var types = grp.Select(pair => pair.Acct).Distinct().ToList();
                // For example, two types at location 5 that both map to account 40 route it to 40.
                // If they map to 40 and 41, location 5 is left out.
                if (types.Count == 1)
                    result[grp.Key] = types[0];
            }

            return result;
        }

        public bool PostEntry(long cashbookId, long userId)
        {
            var db = BusinessDomain.DataAccessProvider;
            var entry = db.GetCashbookEntryRow(cashbookId);
            if (entry == null)
                return false;

            var result = new Result();
            // The maps are loaded fresh for each single post. PostRange loads them once per run
            // instead.
            PostOne(db, entry, TypeMap(), CashAccountId(), LocationMap(), userId, result);
            // False covers a missing row, a skipped row and a closed period alike.
            return result.Posted > 0;
        }

        /// <summary>
        /// Removes the journal entry posted for one cash-book line.
        /// </summary>
        public void Unpost(long cashbookId)
        {
            // Removes the entry whatever its period, because no closed-period check is made here.
            BusinessDomain.DataAccessProvider.DeleteJournalEntriesBySource(9018, cashbookId);
        }

        public Result PostRange(DateTime dateFrom, DateTime dateTo, long userId)
        {
            var db = BusinessDomain.DataAccessProvider;
            var result = new Result();

            // Loaded once, so every row in the run is posted against the same configuration.
            var map = TypeMap();
            long cashAccount = CashAccountId();
            var locations = LocationMap();

            // No location filter: every row in the period is read.
            var rows = db.GetCashbookEntryRows(dateFrom, dateTo.Date.AddDays(1).AddSeconds(-1), 0);

            foreach (var row in rows)
                PostOne(db, row, map, cashAccount, locations, userId, result);

            // Orphans. A row that was posted and has since been deleted would keep its
            // journal entry forever.
            var liveIds = new HashSet<long>(rows.Select(e => e.Id));
            // Uses the same window as the row query. Any journal entry whose source row falls
            // inside it but was not read counts as orphaned.
            var posted = db.GetJournalSourceAcctsInRange(9018, dateFrom, dateTo.Date.AddDays(1).AddSeconds(-1));
            foreach (long acctId in posted)
            {
                if (!liveIds.Contains(acctId))
                {
                    db.DeleteJournalEntriesBySource(9018, acctId);
                    result.Removed++;
                }
            }

            return result;
        }

        static void PostOne(Warehouse.Data.DataProvider provider, CashbookEntryRow entry,
            IDictionary<long, CashbookTypeAccount> map, long cashAccount, IDictionary<long, long> registers,
            long userId, Result result)
        {
            var legs = Plan(entry, map, cashAccount, registers, out Skip skip);

            if (legs.Count == 0)
            {
                // A row that now skips must not keep an entry posted for it earlier.
                if (entry != null)
                    provider.DeleteJournalEntriesBySource(9018, entry.Id);
                if (skip == Skip.TypeUnmapped)
                    result.Unmapped++;
                else
                    result.Skipped++;
                return;
            }

            // A period that resolves to null is still posted with no period id.
            long? periodId;
            try
            {
                periodId = PostingEngine.ResolvePeriod(provider, entry.Date);
            }
            catch (InvalidOperationException)
            {
                result.ClosedPeriod++;
                return;
            }

            using (var transaction = new Warehouse.Data.DbTransaction(provider))
            {
                // Deleting first makes reposting idempotent: one row never has more than one
                // entry. Because this is inside the transaction, a failed insert keeps the old
                // entry.
                provider.DeleteJournalEntriesBySource(9018, entry.Id);

                // Trim removes the trailing space left when the description is empty.
                string description = $"{Translator.GetString("Cash book")} {entry.Id}: {entry.Description ?? string.Empty}".Trim();
                long entryId = provider.InsertJournalEntry(
                    provider.GetNextJournalEntryNumber(entry.Date), entry.Date, periodId,
                    description.Length > 255 ? description.Substring(0, 255) : description,
                    9018, entry.Id, string.Empty, null, userId);

                // The matched cash-book type, carrying its element code and cost center.
                CashbookTypeAccount matched = null;
                // Transfers have no type mapping, so their legs never receive an element code or a
                // cost center.
                if (!entry.IsTransfer)
                    map.TryGetValue(TypeKey(entry), out matched);

                int lineNo = 1;
                foreach (var leg in legs)
                {
                    // A leg is the matched account only when it is the type's own account;
                    // a transfer's legs are the two register accounts and carry no center.
                    bool isMatched = matched != null && leg.AcctId == matched.AccountId;

                    provider.InsertJournalLine(
                        entryId, lineNo++, leg.AcctId, leg.DebitAmount, leg.CreditAmount,
                        entry.PartnerId > 1 ? entry.PartnerId : 0, entry.LocationId, 0, 0, string.Empty,
                        0, 0, 0,
                        isMatched ? matched.ElementCode ?? string.Empty : string.Empty,
                        isMatched ? matched.CostCenterId : 0);
                }

                // Nothing is committed if any line insert throws before this point.
                transaction.Complete();
            }

            result.Posted++;
        }
    }
}
