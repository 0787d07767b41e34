using System;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// Closes an accounting period by carrying its result into retained earnings and
    /// locking it against further posting.
    ///
    /// Closing is a deliberate, reversible act. The foreign holdings are revalued at
    /// the period end, the VAT balances are settled when the policy asks for it, and
    /// one POSTED summary entry sweeps every result account to zero and carries the
    /// net onto retained earnings, code 3100. Under the year-end treatment the
    /// year-to-date result is carried instead, onto 630 for a profit or 640 for a loss.
    ///
    /// Reopening deletes the period's closing entries and opens it again.
    /// </summary>
    public class PeriodCloseService
    {
        /// <summary>Retained earnings: the account that receives the result.</summary>
        public const string RetainedEarningsCode = "3100";

        public CloseResult Close(long periodId, long userId)
        {
            var dataAccessProvider = BusinessDomain.DataAccessProvider;
            var result = new CloseResult();

            var period = AccountingPeriod.GetById(periodId);
            if (period == null)
                throw new InvalidOperationException("The accounting period no longer exists.");

            if (!period.IsOpen)
                throw new InvalidOperationException(
                    $"Period {period.Code} is already {period.Status}.");

            var policy = AccountingPolicy.LoadSafe();
            var wholeYear = policy.ResultClose == AccountingPolicy.CloseTreatment.YearEnd;
            // When carry is false the period still closes and is still revalued, but no result
            // entry is written and AccountsCleared stays zero.
            var carry = policy.CarriesResultOn(period.DateTo);

            Account carrying = null;
            Account profitAccount = null;
            Account lossAccount = null;
            // The carry accounts are looked up before the transaction opens, so a missing account
            // throws before anything is revalued or posted.
            if (carry && !wholeYear)
            {
                carrying = Account.GetByCode(RetainedEarningsCode);
                if (carrying == null)
                    throw new InvalidOperationException(
                        string.Format("No account with code {0} exists to carry the result to.",
                                      RetainedEarningsCode));
            }
            else if (carry)
            {
                profitAccount = Account.GetByCode("630");
                lossAccount = Account.GetByCode("640");

                if (profitAccount == null || lossAccount == null)
                    throw new InvalidOperationException(
                        string.Format("The year-end close needs accounts {0} and {1} in the chart of accounts.",
                                      "630", "640"));
            }

            // One transaction, because the closing entry, the status change and the
            // revaluation form a single act.
            using (var transaction = new DbTransaction(dataAccessProvider))
            {
                // Revaluation and VAT settlement are posted before the result balances are read,
                // so any result-account movements they make are included in the sweep.
                var reexpression = CurrencyRevaluationService.Post(period.DateTo, userId);

                result.RevaluedHoldings = reexpression.Movements;
                result.ExchangeDifference = reexpression.Net;
                result.ReversalSkipped = reexpression.ReversalSkipped ?? String.Empty;

                if (policy.VatSettlementOnClose && VatSettlement.IsAvailable())
                {
                    var settlement = VatSettlement.Post(period.Id, userId);

                    result.VatSettled = settlement.Net;
                    result.VatAccountCode = settlement.SettlementAccountCode;
                    result.VatEntryId = settlement.EntryId;
                }

                // Under year-end treatment the balances run from 1 January to the period end. For
                // example, a December period ending on 31 December sums the whole year.
                var balancesFrom = carry && wholeYear ? new DateTime(period.DateTo.Year, 1, 1) : period.DateFrom;
                var balances = dataAccessProvider.GetResultAccountBalances(balancesFrom, period.DateTo);
                var net = balances.Sum(balance => balance.Value3);

                result.Result = net;
                result.AccountsCleared = carry ? balances.Count : 0;

                if (carry && balances.Count > 0)
                {
                    // A zero net counts as a profit and goes to 630. Its carry line is then zero
                    // on both sides.
                    var target = wholeYear ? (net < 0 ? lossAccount : profitAccount) : carrying;

                    var entryId = dataAccessProvider.InsertJournalEntry(
                        dataAccessProvider.GetNextJournalEntryNumber(period.DateTo),
                        period.DateTo,
                        period.Id,
                        String.Format("{0} {1}", Translator.GetString("Year-end close"), period.Code),
                        9999,
                        period.Id,
                        string.Empty,
                        null,
                        userId);

                    var lineNumber = 1;
                    foreach (var balance in balances)
                    {
                        var amount = balance.Value3;
                        // A positive balance is posted as a debit and a negative one as a credit.
                        // For example, a balance of -250 becomes a credit of 250.
                        dataAccessProvider.InsertJournalLine(entryId, lineNumber++, balance.Value1,
                            amount > 0 ? amount : 0, amount < 0 ? -amount : 0,
                            0L, 0L, 0L, 0L, string.Empty);
                    }

                    // The carry line takes the opposite side of the net, so the entry balances.
                    // For example, a net of 400 is credited 400.
                    dataAccessProvider.InsertJournalLine(entryId, lineNumber, target.Id,
                        net < 0 ? -net : 0, net > 0 ? net : 0,
                        0L, 0L, 0L, 0L, string.Empty);

                    result.EntryId = entryId;
                    result.Carried = true;
                    result.CarryAccountCode = target.Code;
                    result.CarriedWholeYear = wholeYear;
                }

                // The status is committed inside the same transaction, so a failed posting leaves
                // the period open.
                period.Status = PeriodStatus.Closed;
                period.CommitChanges();
                transaction.Complete();
            }

            result.Success = true;
            return result;
        }

        /// <summary>
        /// Reopen a closed period.
        ///
        /// The period's closing entries are deleted outright — a mere reversal would
        /// leave its net lines standing and the statements would then double-count the
        /// result.
        /// </summary>
        public void Reopen(long periodId)
        {
            var dataAccessProvider = BusinessDomain.DataAccessProvider;

            var period = AccountingPeriod.GetById(periodId);
            if (period == null)
                throw new InvalidOperationException("The accounting period no longer exists.");

            if (period.Status == PeriodStatus.Locked)
                throw new InvalidOperationException(
                    "This period is locked and cannot be reopened.");

            // Under the year-end treatment a month's result is carried by the period that
            // closes the year; that period must be reopened first.
            var policy = AccountingPolicy.LoadSafe();
            // This check applies only to months that do not close the year. The closing period
            // itself passes straight to deletion.
            if (policy.ResultClose == AccountingPolicy.CloseTreatment.YearEnd && !policy.CarriesResultOn(period.DateTo))
            {
                var yearStart = new DateTime(period.DateTo.Year, 1, 1);
                var yearEnd = new DateTime(period.DateTo.Year, 12, 31, 23, 59, 59);

                // A 9999 entry in the same year belonging to another period means the year's
                // result has already been carried. Deleting this month alone would leave that
                // carry stale.
                if (dataAccessProvider.GetPostedDocumentEntries(9999, yearStart, yearEnd)
                    .Any(entry => entry.Value1 != period.Id))
                    throw new InvalidOperationException(
                        string.Format("The result of {0} has already been carried by the year-end close. Reopen the period that holds it before reopening {1}.",
                                      period.DateTo.Year, period.Code));
            }

            using (var transaction = new DbTransaction(dataAccessProvider))
            {
                // This deletes the result carry that Close wrote, dated within this period.
                foreach (var sourceEntry in dataAccessProvider
                    .GetPostedDocumentEntries(9999, period.DateFrom, period.DateTo))
                {
                    dataAccessProvider.DeleteJournalEntry(sourceEntry.Value2);
                }

                // This also removes the entries kept under source 9029 for this period.
                dataAccessProvider.DeleteJournalEntriesBySource(9029, period.Id);

                period.Status = PeriodStatus.Open;
                period.CommitChanges();

                transaction.Complete();
            }
        }

        public class CloseResult
        {
            public long EntryId { get; set; }
            public int AccountsCleared { get; set; }
            public double Result { get; set; }
            public bool Success { get; set; }
            public string Error { get; set; }

            /// <summary>Holdings whose value changed, re-expressed at closing.</summary>
            public int RevaluedHoldings { get; set; }
            public double ExchangeDifference { get; set; }

            /// <summary>
            /// The accounts whose revaluation reversal was skipped, for the operator.
            /// Empty when every holding reversed cleanly, which is the normal case.
            /// </summary>
            public string ReversalSkipped { get; set; } = String.Empty;

            /// <summary>True when a closing entry carried the result.</summary>
            public bool Carried { get; set; }

            /// <summary>True when the result was carried under the year-end treatment.</summary>
            public bool CarriedWholeYear { get; set; }

            /// <summary>The VAT balance cleared at close, when the titular opted in. Zero
            /// when the policy is off or nothing was settled.</summary>
            public double VatSettled { get; set; }

            /// <summary>The settlement's anchor account. Empty when `VatSettled` is zero.</summary>
            public string VatAccountCode { get; set; } = String.Empty;

            /// <summary>The journal entry that carried the VAT balances. Zero when
            /// nothing settled.</summary>
            public long VatEntryId { get; set; }

            /// <summary>The account the result was carried onto, when it was carried.</summary>
            public string CarryAccountCode { get; set; } = String.Empty;
        }
    }
}
