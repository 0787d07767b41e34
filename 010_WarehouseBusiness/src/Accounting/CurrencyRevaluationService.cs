using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// The journal entry a change in exchange rates makes necessary: every holding the company keeps
    /// in a currency is rebuilt at the rate in force on the day, and the difference booked to gain
    /// or loss on exchange rates.
    ///
    /// The entries' source is the date encoded yyyymmdd, so a re-run of a day replaces that day's
    /// entries.
    /// </summary>
    public static class CurrencyRevaluationService
    {
        /// <summary>839 Loss on exchange rates, 924 Gain on exchange rates.</summary>
        public const string LossAccountCode = "839";
        public const string GainAccountCode = "924";

        /// <summary>
        /// The source code of the revaluation entries; together with the yyyymmdd value it
        /// identifies one day's run for deletion.
        /// </summary>
        const int JournalSourceFx = 9016;
        /// <summary>
        /// A separate source for the reversal, so a re-run can delete the reversal independently of
        /// the revaluation.
        /// </summary>
        const int JournalSourceFxReversal = 9026;

        public sealed class Holding
        {
            public long AccountId { get; set; }
            public string AccountCode { get; set; }
            public string AccountName { get; set; }
            public long CurrencyId { get; set; }
            public string CurrencyName { get; set; }
            public double InCurrency { get; set; }
            public double BookValue { get; set; }
            public double Rate { get; set; }
            /// <summary>
            /// Example: 100 units at a rate of 24.5 give 2450; with a book value of 2400 the
            /// difference is a gain of 50.
            /// </summary>
            public double CurrentValue { get { return InCurrency * Rate; } }
            public double Difference { get { return CurrentValue - BookValue; } }
        }

        public sealed class Preview
        {
            public List<Holding> Holdings { get; } = new List<Holding>();
            public double Gain { get; set; }
            public double Loss { get; set; }
            public double Net { get { return Gain - Loss; } }
            /// <summary>
            /// Only holdings whose difference is not zero count; Post books nothing when this is
            /// zero.
            /// </summary>
            public int Movements { get { return Holdings.Count(holding => !Number.IsZero(holding.Difference)); } }

            /// <summary>The policy this run applied – under an equity policy the gain and the loss
            /// are booked to 698 instead of 924/839.</summary>
            public AccountingPolicy.FxTreatment Treatment { get; set; }

            /// <summary>The reversal entry booked on the following day, and that day;
            /// zero and empty while no revaluation has been reversed.</summary>
            public long ReversalEntryId { get; set; }
            public DateTime? ReversalDate { get; set; }

            /// <summary>Why the reversal could not be booked – the period of the following day is
            /// closed. Empty when nothing was skipped.</summary>
            public string ReversalSkipped { get; set; } = string.Empty;
        }

        /// <summary>Gain, shortfall, and the currency movements in between – no database work.</summary>
        public static Preview Summarise(IEnumerable<Holding> holdings)
        {
            var preview = new Preview();
            if (holdings == null) return preview;
            foreach (var holding in holdings)
            {
                preview.Holdings.Add(holding);
                // A difference of exactly zero falls into Loss and adds nothing to it, so Gain and
                // Loss are both never negative.
                if (holding.Difference > 0) preview.Gain += holding.Difference;
                else preview.Loss += -holding.Difference;
            }
            return preview;
        }

        /// <summary>The yyyymmdd source of the revaluation run on a date.</summary>
        public static long SourceAcctFor(DateTime asOf)
        {
            // Example: 11 April 2026 gives 20260411, which is also the second key when entries are
            // deleted by source.
            return (asOf.Year * 10000L) + (asOf.Month * 100L) + asOf.Day;
        }

        /// <summary>Every currency holding as at the end of a date, with the rate in force then.</summary>
        public static Preview Look(DateTime asOf)
        {
            return Look(asOf, AccountingPolicy.LoadSafe().Monetary);
        }

        /// <summary>
        /// The revaluation under an explicit monetary classification. Which accounts count as
        /// monetary is a policy the firm holds, and the look answers to whichever one it is handed.
        /// </summary>
        public static Preview Look(DateTime asOf, MonetaryAccounts monetary)
        {
            var provider = BusinessDomain.DataAccessProvider;
            // The last second of the day, so holdings dated at any time on asOf are included.
            DateTime end = asOf.Date.AddDays(1).AddSeconds(-1);

            Dictionary<long, Currency> currencies = Currency.GetAll()
                .GroupBy(currency => currency.Id).ToDictionary(group => group.Key, group => group.First());
            Dictionary<long, Account> accounts = Account.GetAll()
                .GroupBy(account => account.Id).ToDictionary(group => group.Key, group => group.First());

            // A chart without a chosen classification treats every foreign-currency account as monetary.
            monetary = monetary ?? MonetaryAccounts.Everything;
            var holdings = new List<Holding>();
            foreach (ObjectsContainer<long, long, double, double> row in provider.GetCurrencyHoldings(end))
            {
                long accountId = row.Value1, currencyId = row.Value2;
                Currency currency; Account account;
                // A row whose currency or account is not in the catalogue is skipped rather than
                // revalued without a name or rate.
                if (!currencies.TryGetValue(currencyId, out currency) || !accounts.TryGetValue(accountId, out account))
                    continue;
                if (!monetary.Includes(account.Code)) continue;

                holdings.Add(new Holding
                {
                    AccountId = accountId, AccountCode = account.Code, AccountName = account.Name,
                    CurrencyId = currencyId, CurrencyName = currency.Name,
                    InCurrency = row.Value3, BookValue = row.Value4, Rate = currency.ExchangeRate
                });
            }
            // Holdings with no difference are dropped here, so every holding in the preview moves.
            return Summarise(holdings.Where(holding => !Number.IsZero(holding.Difference)));
        }

        /// <summary>
        /// Books the revaluation dated <paramref name="asOf"/>, replacing an earlier run of that day.
        /// Under the equity policy its reversal is booked on the following day too, when that day's
        /// period is open.
        /// </summary>
        public static Preview Post(DateTime asOf, long userId)
        {
            AccountingPolicy policy = AccountingPolicy.LoadSafe();
            Preview preview = Look(asOf, policy.Monetary);
            preview.Treatment = policy.UnrealisedFx;
            // With nothing to revalue, the earlier entries of that day are left untouched, because
            // the deletes below are never reached.
            if (preview.Movements == 0) return preview;

            bool equity = policy.UnrealisedFx == AccountingPolicy.FxTreatment.Equity;
            // Under the equity policy both the gain and the loss go to 698 Reserves.
            Account gainAccount = Account.GetByCode(equity ? "698" : GainAccountCode);
            Account lossAccount = Account.GetByCode(equity ? "698" : LossAccountCode);
            // Both accounts are checked before the transaction opens, so a missing account leaves
            // the earlier run in place.
            if (lossAccount == null || gainAccount == null)
                throw new InvalidOperationException(equity
                    ? string.Format("The chart of accounts needs {0} to book unrealised exchange differences to equity.", "698")
                    : string.Format("The chart of accounts needs {0} and {1} to book exchange differences.", LossAccountCode, GainAccountCode));

            DataProvider provider = BusinessDomain.DataAccessProvider;
            long acctId = SourceAcctFor(asOf);
            DateTime reversalDate = asOf.Date.AddDays(1);
            long? reversalPeriodId = null;
            string reversalSkipped = string.Empty;

            // A closed period on the following day skips the reversal rather than refusing the run.
            if (equity && !TryResolveOpenPeriod(provider, reversalDate, out reversalPeriodId))
                reversalSkipped = string.Format(
                    "The period covering {0:d} is closed, so the reversal of this revaluation was not posted.", reversalDate);

            using (DbTransaction tx = new DbTransaction(provider))
            {
                // Both sources are deleted inside the transaction, so a re-run replaces the day's
                // entries and an equity run without a reversal also removes a reversal left by a
                // previous run.
                provider.DeleteJournalEntriesBySource(JournalSourceFx, acctId);
                provider.DeleteJournalEntriesBySource(JournalSourceFxReversal, acctId);
                // The holdings are read again without the deleted entries, so a re-run after the
                // rate changed books the whole difference and not only the change since the last run.
                preview = Look(asOf, policy.Monetary);
                preview.Treatment = policy.UnrealisedFx;

                long entryId = provider.InsertJournalEntry(
                    provider.GetNextJournalEntryNumber(asOf.Date), asOf.Date,
                    PostingEngine.ResolvePeriod(provider, asOf.Date),
                    $"{Translator.GetString("Exchange difference")} {asOf:yyyy-MM-dd}",
                    JournalSourceFx, acctId, string.Empty, null, userId);
                // The sign of 1 books the revaluation; the reversal below reuses the same preview
                // with -1, giving the mirror image.
                WriteLines(provider, entryId, preview, gainAccount, lossAccount, 1);

                // Under the equity policy a reversing entry dated the following day undoes the revaluation.
                if (equity && string.IsNullOrEmpty(reversalSkipped))
                {
                    long reversalId = provider.InsertJournalEntry(
                        provider.GetNextJournalEntryNumber(reversalDate), reversalDate,
                        reversalPeriodId,
                        $"{Translator.GetString("Exchange difference reversal")} {asOf:yyyy-MM-dd}",
                        JournalSourceFxReversal, acctId, string.Empty, null, userId);
                    WriteLines(provider, reversalId, preview, gainAccount, lossAccount, -1);
                    preview.ReversalEntryId = reversalId;
                    preview.ReversalDate = reversalDate;
                }

                // Nothing is kept unless the transaction completes; the return value is filled in
                // only after it has.
                tx.Complete();
            }
            preview.ReversalSkipped = reversalSkipped;
            return preview;
        }

        static void WriteLines(DataProvider provider, long entryId, Preview preview,
                               Account gainAccount, Account lossAccount, int sign)
        {
            int line = 1;
            foreach (Holding holding in preview.Holdings)
            {
                // With a sign of -1 the debit and credit of every holding line swap, which
                // reverses it.
                double difference = holding.Difference * sign;
                if (Number.IsZero(difference)) continue;
                // debit = amount: a positive difference debits the account and credits the gain
                provider.InsertJournalLine(entryId, line++, holding.AccountId,
                    difference > 0 ? difference : 0, difference < 0 ? -difference : 0, 0, 0, 0, 0,
                    $"{holding.CurrencyName} · {holding.Rate:F4}", holding.CurrencyId, holding.Rate);
            }
            // The gain is credited by the revaluation and debited by the reversal. Because Gain
            // and Loss add up to the holding differences, the entry balances.
            if (!Number.IsZero(preview.Gain))
                provider.InsertJournalLine(entryId, line++, gainAccount.Id,
                    sign > 0 ? 0 : preview.Gain, sign > 0 ? preview.Gain : 0, 0, 0, 0, 0, string.Empty);
            if (!Number.IsZero(preview.Loss))
                provider.InsertJournalLine(entryId, line, lossAccount.Id,
                    sign > 0 ? preview.Loss : 0, sign > 0 ? 0 : preview.Loss, 0, 0, 0, 0, string.Empty);
        }

        static bool TryResolveOpenPeriod(DataProvider provider, DateTime date, out long? periodId)
        {
            periodId = null;
            ObjectsContainer<long, int> period = provider.GetPeriodForDate(date);
            // With no period covering the date, the reversal is posted with no period id.
            if (period == null) return true; // no period covers the date – classic mode applies
            // Any status other than 0 counts as closed, and the reversal is skipped.
            if (period.Value2 != 0 /* Active */) return false;
            periodId = period.Value1;
            return true;
        }
    }
}
