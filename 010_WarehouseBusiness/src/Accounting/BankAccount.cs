using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// Bank account business object. One instance per bank account; many per company.
    /// </summary>
    public class BankAccount
    {
        [DbColumn(DataField.BankAccountId)]
        public long Id { get; set; }

        [DbColumn(DataField.BankAccountName, 255)]
        public string Name { get; set; } = string.Empty;

        /// <summary>The chart-of-accounts record this bank account is tied to.</summary>
        [DbColumn(DataField.BankAccountAccountId)]
        public long AccountId { get; set; }

        [DbColumn(DataField.BankAccountNumber, 100)]
        public string? Number { get; set; }

        [DbColumn(DataField.BankAccountOpeningBalance)]
        public double OpeningBalance { get; set; }

        [DbColumn(DataField.BankAccountOpeningDate)]
        public DateTime? OpeningDate { get; set; }

        [DbColumn(DataField.BankAccountIsActive)]
        public bool IsActive { get; set; } = true;

        public BankAccount CommitChanges()
        {
            // The same call both inserts and updates, and the instance is returned so calls can be
            // chained.
            BusinessDomain.DataAccessProvider.AddUpdateBankAccount(this);
            return this;
        }

        /// <summary>All bank accounts, including inactive ones (filter on <see cref="IsActive"/> at the caller pickers).</summary>
        public static LazyListModel<BankAccount> GetAll()
            => BusinessDomain.DataAccessProvider.GetAllBankAccounts<BankAccount>();

        /// <summary>
        /// Loads the full list and scans it, so the lookup costs as much as GetAll.
        /// </summary>
        public static BankAccount? GetById(long id)
            => GetAll().FirstOrDefault(b => b.Id == id);

        /// <summary>
        /// Ask for permission before calling Delete, which does not check it here.
        /// </summary>
        public static DeletePermission RequestDelete(long id)
            => BusinessDomain.DataAccessProvider.CanDeleteBankAccount(id);

        public static void Delete(long id)
            => BusinessDomain.DataAccessProvider.DeleteBankAccount(id);
    }

    /// <summary>
    /// One row of the bank book - journal movements that hit the bank's chart-of-accounts record
    /// over a date range.
    /// </summary>
    public class BookMovement
    {
        public long JournalLineId { get; set; }

        public DateTime Date { get; set; }

        public string Description { get; set; } = string.Empty;

        /// <summary>Signed amount against the bank account (positive = debit/money in, negative = credit/money out).</summary>
        public double Amount { get; set; }

        /// <summary>
        /// Maps the provider's positional tuple fields; a null description becomes an empty string
        /// so callers need not test for null.
        /// </summary>
        public static List<BookMovement> ForAccount(long accountId, DateTime dateFrom, DateTime dateTo)
            => BusinessDomain.DataAccessProvider.GetBankBookMovements(accountId, dateFrom, dateTo)
                .Select(c => new BookMovement
                {
                    JournalLineId = c.Value1,
                    Date = c.Value2,
                    Amount = c.Value3,
                    Description = c.Value4 ?? string.Empty
                })
                .ToList();
    }

    /// <summary>
    /// The live reconciliation balance for a bank-account + statement + date range. Lets the UI
    /// answer "is this statement balanced?" without re-deriving the formula in two places.
    /// Opening + movements from matched rows; the unmatched deltas show what still needs attention.
    /// </summary>
    public class ReconciliationBalance
    {
        /// <summary>Book balance at the start of a range: declared opening plus the ledger movements before it, rounded to cents.</summary>
        public static double OpeningBookBalance(double declaredOpening, double ledgerBefore)
            => Math.Round(declaredOpening + ledgerBefore, 2);

        /// <summary>Net debit minus credit posted to the given chart-of-accounts record before <paramref name="date"/>.</summary>
        public static double LedgerBefore(long accountId, DateTime date)
        {
            // A non-positive id means the bank account is not tied to a chart-of-accounts record,
            // so there is no ledger history and the opening stays at the declared figure.
            if (accountId <= 0)
                return 0d;

            // Pulls every account's openings before the day (time of day dropped) and keeps only
            // this one; an account with no rows sums to 0.
            return BusinessDomain.DataAccessProvider.GetAccountOpeningsBefore(date.Date, false)
                .Where(row => row.AccountId == accountId)
                .Sum(row => row.DebitMinusCredit);
        }

        /// <summary>Opening book balance of a bank account at <paramref name="dateFrom"/>; falls back to the declared opening on failure.</summary>
        public static double OpeningFor(BankAccount? account, DateTime dateFrom)
        {
            // With no account there is nothing to open from, so the range starts at zero.
            if (account == null)
                return 0d;

            try
            {
                // Example: declared opening 1000.00 plus ledger net of 250.456 before the range
                // gives 1250.46.
                return OpeningBookBalance(account.OpeningBalance, LedgerBefore(account.AccountId, dateFrom));
            }
            catch
            {
                // Any failure while reading the ledger falls back to the declared opening
                // unrounded, so the screen still shows a figure instead of throwing.
                return account.OpeningBalance;
            }
        }

        /// <summary>Opening balance of the bank account for the reconciled range.</summary>
        public double OpeningBalance { get; set; }

        /// <summary>What the statement says this account closed at (user-entered when creating it).</summary>
        public double StatementClosingBalance { get; set; }

        /// <summary>Sum of all bank-book movements in the date range.</summary>
        public double BookMovementsTotal { get; set; }

        /// <summary>Sum of statement-line amounts in this statement that are already matched.</summary>
        public double MatchedTotal { get; set; }

        /// <summary>Statement-line amounts currently unmatched (should be zero at close).</summary>
        public double UnmatchedStatementTotal { get; set; }

        /// <summary>
        /// Bank-book movements within the date range not matched to any line in this statement
        /// (should be zero at close).
        /// </summary>
        public double UnmatchedBookTotal { get; set; }

        /// <summary>OpeningBalance + BookMovementsTotal - what the book ends at.</summary>
        public double BookEndingBalance => OpeningBalance + BookMovementsTotal;

        /// <summary>Statement closing balance minus book ending balance, rounded to cents - &lt; 0.005 means at-balance.</summary>
        public double Difference => Math.Round(StatementClosingBalance - BookEndingBalance, 2);

        /// <summary>
        /// All three must be within half a cent: a statement whose totals agree but still has
        /// unmatched lines or movements is not balanced.
        /// </summary>
        public bool IsBalanced => Math.Abs(Difference) < Epsilon
                                  && Math.Abs(UnmatchedStatementTotal) < Epsilon
                                  && Math.Abs(UnmatchedBookTotal) < Epsilon;

        /// <summary>
        /// Half a cent, matching the two-decimal rounding used for Difference.
        /// </summary>
        private const double Epsilon = 0.005;
    }
}
