using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Accounting;

/// <summary>
/// Closing adjustments a period cannot make out of its own documents.
///
/// An accrual books what was earned or incurred by the cut-off from a figure that exists nowhere
/// else — an estimate or a provision decision. The amount and the counter account are chosen once
/// per period and kind.
///
/// <para>Expense and income accruals open the following period as the exact reverse of
/// themselves; the provision does not — it is measured afresh at the next cut-off.</para>
/// </summary>
public static class ClosingAccruals
{
    /// <summary>Accrued purchases and services — a liability to whoever supplied them.</summary>
    public const string AccruedExpenseCode = "480";

    /// <summary>Accrued income — a receivable.</summary>
    public const string AccruedIncomeCode = "173";

    /// <summary>Allowance for doubtful debt.</summary>
    public const string DoubtfulProvisionCode = "369";

    /// <summary>Default counter account for an expense accrual.</summary>
    public const string DefaultExpenseCode = "822";

    /// <summary>Default counter account for an income accrual.</summary>
    public const string DefaultIncomeCode = "950";

    /// <summary>Default counter account for the provision's expense.</summary>
    public const string DefaultProvisionExpenseCode = "865";

    /// <summary>
    /// Anything that is neither accrual kind falls to the provision account.
    /// </summary>
    public static string BalanceAccountCodeOf(Kind kind) => kind switch
    {
        Kind.AccruedExpense => AccruedExpenseCode,
        Kind.AccruedIncome => AccruedIncomeCode,
        _ => DoubtfulProvisionCode,
    };

    public static string SuggestedCounterCodeOf(Kind kind) => kind switch
    {
        Kind.AccruedExpense => DefaultExpenseCode,
        Kind.AccruedIncome => DefaultIncomeCode,
        _ => DefaultProvisionExpenseCode,
    };

    /// <summary>Accruals are written to be unwound; the provision is recomputed.</summary>
    public static bool ReversesByDefault(Kind kind) => kind != Kind.DoubtfulProvision;

    /// <summary>The receivable is carried on the debit side; the payable and the provision on the credit side.</summary>
    public static bool BalanceOnDebit(Kind kind) => kind == Kind.AccruedIncome;

    public static string TitleOf(Kind kind) => kind switch
    {
        Kind.AccruedExpense => "Accrued expenses payable",
        Kind.AccruedIncome => "Accrued income receivable",
        _ => "Allowance for doubtful accounts",
    };

    /// <summary>
    /// One source key per kind per period.
    /// </summary>
    public static long SourceAcctFor(long periodId, Kind kind) => periodId * 10L + (int)kind;

    /// <summary>
    /// What would be posted for this period, with what is already on record against it.
    ///
    /// The provision's suggestion is derived from the receivables over 90 days at the period's end.
    /// </summary>
    public static List<Proposal> Look(long periodId)
    {
        var db = BusinessDomain.DataAccessProvider;
        var period = AccountingPeriod.GetById(periodId)
            ?? throw new InvalidOperationException("The accounting period no longer exists.");
        var policy = AccountingPolicy.LoadSafe();

        var prior = new Dictionary<long, long>();
        // Keyed by source key, with the entry id as the value. Where a key repeats, the later row
        // wins.
        foreach (var row in db.GetPostedDocumentEntries(9027, period.DateFrom, period.DateTo))
            prior[row.Value1] = row.Value2;

        var proposals = new List<Proposal>();
        foreach (Kind kind in new[] { Kind.AccruedExpense, Kind.AccruedIncome, Kind.DoubtfulProvision })
        {
            var balance = Account.GetByCode(BalanceAccountCodeOf(kind));
            var counter = Account.GetByCode(SuggestedCounterCodeOf(kind));
            var proposal = new Proposal
            {
                Which = kind,
                Title = TitleOf(kind),
                BalanceAccountCode = BalanceAccountCodeOf(kind),
                BalanceAccountName = balance == null ? string.Empty : balance.Name,
                CounterAccountId = counter == null ? 0 : counter.Id,
                CounterAccountCode = counter == null ? string.Empty : counter.Code,
                CounterAccountName = counter == null ? string.Empty : counter.Name,
                BalanceIsDebit = BalanceOnDebit(kind),
                Reverses = ReversesByDefault(kind),
            };

            // Only an entry recorded under 9027 is found, so a posted reversal alone does not make
            // a kind appear posted.
            if (prior.TryGetValue(SourceAcctFor(periodId, kind), out var entryId))
            {
                proposal.EntryId = entryId;
                proposal.PostedAmount = AmountOfEntry(db, entryId);
            }
            proposals.Add(proposal);
        }

        // Only the provision gets a suggested amount; the two accrual kinds keep an Amount of 0.
        var provision = proposals.First(item => item.Which == Kind.DoubtfulProvision);
        try
        {
            var over90 = ReceivablesValuation.For(
                ReceivablesValuation.Side.Receivable, period.DateTo, 1);

            // For example, 12,000.00 over 90 days at 5% gives a provision of 600.00.
            provision.Amount = Math.Round(over90.OverNinety * policy.DoubtfulPercent / 100.0, 2);
            provision.Basis = string.Format(Translator.GetString("{0} over 90 days × {1}%"),
                over90.OverNinety.ToString("N2"), policy.DoubtfulPercent.ToString("N0"));
        }
        catch
        {
            // A missing rate must not stop the accrual rows rendering — the amount is typed by hand then.
            provision.Basis = string.Empty;
        }

        return proposals;
    }

    /// <summary>
    /// Books one accrual, replacing whatever this period had of its kind.
    ///
    /// Posting with <paramref name="amount"/> of zero books nothing and only clears what was there.
    /// </summary>
    public static long Post(long periodId, Kind kind, long counterAccountId, double amount, bool reverse, long userId)
    {
        var db = BusinessDomain.DataAccessProvider;
        var period = AccountingPeriod.GetById(periodId)
            ?? throw new InvalidOperationException("The accounting period no longer exists.");

        // Only the target period is checked here. A closed following period is handled in
        // TryResolveOpenPeriod.
        if (!period.IsOpen)
            throw new InvalidOperationException(
                $"Period {period.Code} is {period.Status}; reopen it before accruing into it.");

        var balance = Account.GetByCode(BalanceAccountCodeOf(kind))
            ?? throw new InvalidOperationException(
                $"The chart of accounts needs {BalanceAccountCodeOf(kind)} for this accrual.");

        var counter = Account.GetById(counterAccountId)
            ?? throw new InvalidOperationException("Choose the account this accrual is booked against.");

        long sourceAcct = SourceAcctFor(periodId, kind);
        amount = Math.Round(amount, 2);

        using (var transaction = new DbTransaction(db))
        {
            // Both the accrual and its reversal are removed, so a re-post that drops the reversal
            // leaves no stale reversal behind.
            db.DeleteJournalEntriesBySource(9027, sourceAcct);
            db.DeleteJournalEntriesBySource(9028, sourceAcct);

            // Because the rounding above comes first, anything under half a cent is treated as
            // clearing.
            if (Number.IsZero(amount))
            {
                transaction.Complete();
                return 0;
            }

            long entryId = WriteAccrual(db, period.DateTo, period.Id, kind, balance, counter,
                amount, 9027, sourceAcct, userId, sign: 1);

            if (reverse)
            {
                // The reversal is dated the day after the period ends, so it falls into the next
                // period.
                var reverseOn = period.DateTo.Date.AddDays(1);
                // If the next period is closed or locked, nothing is posted and the accrual is
                // refused. Past the configured books, it posts with no period.
                if (!TryResolveOpenPeriod(db, reverseOn, out long? nextPeriod))
                    throw new InvalidOperationException(
                        "The following period is closed or locked; reopen it before posting a reversing accrual.");
                WriteAccrual(db, reverseOn, nextPeriod, kind, balance, counter,
                    amount, 9028, sourceAcct, userId, sign: -1);
            }

            transaction.Complete();
            return entryId;
        }
    }

    /// <summary>
    /// Balance leg on its own side, counter leg opposite. A negative <paramref name="sign"/>
    /// is the reversal, which moves each by the exact opposite of the original.
    /// </summary>
    static long WriteAccrual(Warehouse.Data.DataProvider provider, DateTime date, long? periodId, Kind kind,
        Account balance, Account counter, double amount, int sourceType, long sourceAcct, long userId, int sign)
    {
        long entryId = provider.InsertJournalEntry(
            provider.GetNextJournalEntryNumber(date), date, periodId,
            Translator.GetString(sign > 0 ? TitleOf(kind) : "Accrual reversal"),
            sourceType, sourceAcct, string.Empty, null, userId);

        // For example, income at +1 debits its balance account, and an expense at +1 credits it.
        // The reversal at -1 flips each side.
        bool debit = BalanceOnDebit(kind) == (sign > 0);

        provider.InsertJournalLine(entryId, 1, balance.Id,
            debit ? amount : 0, debit ? 0 : amount, 0, 0, 0, 0, string.Empty);

        // The counter leg always takes the opposite side for the same amount, so the entry
        // balances.
        provider.InsertJournalLine(entryId, 2, counter.Id,
            debit ? 0 : amount, debit ? amount : 0, 0, 0, 0, 0, string.Empty);

        return entryId;
    }

    static double AmountOfEntry(Warehouse.Data.DataProvider provider, long entryId)
        => provider.GetJournalLines(entryId).Sum(line => line.Value2);

    /// <summary>
    /// The open period a reversal belongs in, or none when the books simply do not extend that far.
    ///
    /// Refuses only an existing but closed or locked period; a date past the configured books is
    /// no violation.
    /// </summary>
    static bool TryResolveOpenPeriod(Warehouse.Data.DataProvider provider, DateTime date, out long? periodId)
    {
        periodId = null;
        var period = provider.GetPeriodForDate(date);
        if (period == null)
            return true;

        // A nonzero Value2 is treated as not open.
        if (period.Value2 != 0)
            return false;

        periodId = period.Value1;
        return true;
    }

    /// <summary>One line of the closing surface. Everything the screen needs, nothing it has to re-derive.</summary>
    public sealed class Proposal
    {
        public Kind Which { get; set; }
        public string Title { get; set; } = string.Empty;
        public string BalanceAccountCode { get; set; } = string.Empty;
        public string BalanceAccountName { get; set; } = string.Empty;

        public long CounterAccountId { get; set; }
        public string CounterAccountCode { get; set; } = string.Empty;
        public string CounterAccountName { get; set; } = string.Empty;

        public bool BalanceIsDebit { get; set; }
        public bool Reverses { get; set; }

        /// <summary>The suggested amount to post.</summary>
        public double Amount { get; set; }

        /// <summary>How the suggestion was reached, for the operator's eye only.</summary>
        public string Basis { get; set; } = string.Empty;

        /// <summary>0 when nothing of this kind is on record against the period.</summary>
        public long EntryId { get; set; }

        public double PostedAmount { get; set; }
        public bool IsPosted => EntryId > 0;
    }

    public enum Kind
    {
        AccruedExpense = 1,
        AccruedIncome = 2,
        DoubtfulProvision = 3,
    }
}
