using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Accounting;
using Warehouse.Data;

namespace Warehouse.Business.FixedAssets
{
    /// <summary>The outcome of one depreciation run.</summary>
    public class DepreciationRunResult
    {
        public int Year { get; set; }

        public int Month { get; set; }

        /// <summary>Assets depreciated this time.</summary>
        public int Depreciated { get; set; }

        /// <summary>Assets left alone because they were already depreciated for the month.</summary>
        public int Skipped { get; set; }

        /// <summary>Assets with no life left in the period, or with nothing to write off.</summary>
        public int NotDue { get; set; }

        /// <summary>The total depreciation expense posted.</summary>
        public double Amount { get; set; }

        /// <summary>The posted journal entry, or 0 when nothing was posted.</summary>
        public long JournalEntryId { get; set; }

        public bool Success { get; set; }

        /// <summary>Why the run failed, when it did.</summary>
        public string Error { get; set; }
    }

    /// <summary>
    /// Posts an accounting period's depreciation.
    /// </summary>
    /// <remarks>
    /// One journal entry accounts for the whole period: each operation type 9004
    /// posting rule becomes a line, the expense rules debited and the accumulated
    /// depreciation rules credited.
    ///
    /// Running it twice is harmless. A run records which assets it has depreciated
    /// for that month, and an asset already in that list is passed over.
    ///
    /// Closed periods are respected: the entry lands in the open period owning the
    /// month's last day, so closing March never blocks depreciating April.
    /// </remarks>
    public class DepreciationService
    {
        /// <summary>
        /// Depreciates every asset for the given year and month.
        /// </summary>
        /// <remarks>
        /// Idempotent: an asset already depreciated for that month is skipped, so a
        /// second run posts nothing.
        ///
        /// The run is a single transaction.
        /// </remarks>
        /// <param name="year">The year to depreciate.</param>
        /// <param name="month">The month to depreciate, 1 to 12.</param>
        /// <param name="userId">The staff member running it.</param>
        /// <returns>What the run did.</returns>
        public DepreciationRunResult Run(int year, int month, long userId)
        {
            DepreciationRunResult result = new DepreciationRunResult { Year = year, Month = month };

            // Checked first because the DateTime constructor below would throw for any other
            // month.
            if (month < 1 || month > 12)
            {
                result.Error = Translator.GetString("The month must be between 1 and 12.");
                return result;
            }

            DataProvider dataAccess = BusinessDomain.DataAccessProvider;
            int precision = BusinessDomain.AppConfiguration.CurrencyPrecision;
            // The entry is always dated the month's last day, the same date
            // DepreciationPeriod.Date gives.
            DateTime entryDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));

            try
            {
                using (DbTransaction dbTransaction = new DbTransaction(dataAccess))
                {
                    // Fixed before anything is posted, so a closed period stops the
                    // run instead of leaving it half done.
                    long? periodId = PostingEngine.ResolvePeriod(dataAccess, entryDate);

                    List<FixedAsset> assets = dataAccess.GetAllFixedAssets();
                    // Assets listed here count as Skipped whatever their status, so a second run
                    // of the same month charges them nothing.
                    HashSet<long> alreadyDone = new HashSet<long>(dataAccess.GetDepreciatedAssetIds(year, month));

                    // Every asset is judged before anything is written, so a throw while deciding
                    // leaves nothing saved.
                    List<KeyValuePair<FixedAsset, DepreciationPeriod>> charges = new List<KeyValuePair<FixedAsset, DepreciationPeriod>>();

                    foreach (FixedAsset asset in assets)
                    {
                        if (alreadyDone.Contains(asset.Id))
                        {
                            result.Skipped++;
                            continue;
                        }

                        // Counted as not due even when an in-service date is already set.
                        if (asset.Status == FixedAssetStatus.Draft)
                        {
                            result.NotDue++;
                            continue;
                        }

                        DepreciationPeriod period = DepreciationSchedule.PeriodFor(asset, year, month, precision);

                        // Null covers months before service, months after the disposal month and
                        // months past the end of the schedule.
                        if (period == null || period.Amount <= 0)
                        {
                            result.NotDue++;
                            continue;
                        }

                        charges.Add(new KeyValuePair<FixedAsset, DepreciationPeriod>(asset, period));
                    }

                    foreach (KeyValuePair<FixedAsset, DepreciationPeriod> charge in charges)
                    {
                        dataAccess.SaveDepreciation(charge.Key.Id, year, month, charge.Value.Date,
                            charge.Value.Amount, charge.Value.AccumulatedAfter, userId);

                        result.Depreciated++;
                        // Rounded after each addition so the total stays at currency precision and
                        // equals the amount the journal lines carry.
                        result.Amount = Math.Round(result.Amount + charge.Value.Amount, precision);
                    }

                    // When nothing was depreciated, no entry is posted and JournalEntryId stays 0.
                    if (result.Depreciated > 0)
                        result.JournalEntryId = Post(result, entryDate, periodId, userId);

                    // Reached only when every save and the posting succeeded. An exception leaves
                    // the using block without it.
                    dbTransaction.Complete();
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                // Counts gathered before the failure stay in the result, so read them only when
                // Success is true.
                result.Error = ex.Message;
                result.Success = false;
            }

            return result;
        }

        /// <summary>Undoes a period's run, removing the entry and the assets' depreciation for it.</summary>
        public DepreciationRunResult Reopen(int year, int month)
        {
            DepreciationRunResult result = new DepreciationRunResult { Year = year, Month = month };

            try
            {
                DataProvider dataAccess = BusinessDomain.DataAccessProvider;

                using (DbTransaction dbTransaction = new DbTransaction(dataAccess))
                {
                    // Built inside the try, so a month outside 1 to 12 throws here and comes back
                    // as Error instead of escaping.
                    DateTime entryDate = new DateTime(year, month, DateTime.DaysInMonth(year, month));
                    PostingEngine.ResolvePeriod(dataAccess, entryDate);   // honours a closed period

                    long journalEntryId = dataAccess.GetDepreciationEntryId(year, month);

                    // Zero or less means the month was never posted. The asset rows are still
                    // removed.
                    if (journalEntryId > 0)
                        dataAccess.DeleteJournalEntry(journalEntryId);

                    // Here Depreciated holds whatever DeleteDepreciation returns, not a count of
                    // newly depreciated assets.
                    result.Depreciated = dataAccess.DeleteDepreciation(year, month);

                    dbTransaction.Complete();
                }

                result.Success = true;
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
                result.Success = false;
            }

            return result;
        }

        static long Post(DepreciationRunResult result, DateTime entryDate, long? periodId, long userId)
        {
            List<PostingRule> rules = PostingRule.GetForOperType(9004);

            if (rules.Count == 0)
                throw new InvalidOperationException(Translator.GetString("No posting rules are defined for depreciation."));

            // Every leg carries the total — one entry for the whole period, however
            // many assets it covers.
            List<(long accountId, double debit, double credit, string elementCode, long costCenterId)> lines =
                new List<(long, double, double, string, long)>();

            // Balancing needs debit and credit rules in equal numbers. One of each with a total of
            // 450.25 posts 450.25 on both sides, while two debits and one credit give 900.50
            // against 450.25 and the entry is refused.
            foreach (PostingRule rule in rules)
            {
                lines.Add(rule.Leg == PostingLeg.Debit
                    ? (rule.AccountId, result.Amount, 0, ExpenseDimensions.DepreciationElementFor(rule), ExpenseDimensions.CostCenterFor(rule))
                    : (rule.AccountId, 0, result.Amount, ExpenseDimensions.DepreciationElementFor(rule), ExpenseDimensions.CostCenterFor(rule)));
            }

            // Never post an entry that does not balance — a mis-seeded rule would
            // otherwise corrupt the books quietly.
            double debits = lines.Sum(line => line.debit);
            double credits = lines.Sum(line => line.credit);

            // The throw propagates out of Run before Complete is called, so Run's transaction is
            // never completed.
            if (!Number.IsEqualTo(debits, credits))
                throw new InvalidOperationException(string.Format(
                    Translator.GetString("The depreciation posting rules produce an unbalanced entry: debit {0}, credit {1}."),
                    debits, credits));

            DataProvider dataAccess = BusinessDomain.DataAccessProvider;

            // The reference is year times 100 plus month, so month 7 of 2030 becomes 203007. The
            // description shows the same month as yyyy-MM.
            long entryId = dataAccess.InsertJournalEntry(
                entryNumber: dataAccess.GetNextJournalEntryNumber(entryDate),
                entryDate: entryDate,
                periodId: periodId,
                description: string.Format("{0} {1:yyyy-MM}", Translator.GetString("Depreciation"), entryDate),
                operTypeId: 9004,
                referenceId: result.Year * 100 + result.Month,
                referenceType: string.Empty,
                exchangeRateId: null,
                createdBy: userId);

            // Line order starts at 1 and follows the order the posting rules were returned in.
            for (int index = 0; index < lines.Count; index++)
            {
                dataAccess.InsertJournalLine(
                    entryId,
                    lineOrder: index + 1,
                    accountId: lines[index].accountId,
                    debit: lines[index].debit,
                    credit: lines[index].credit,
                    businesspartnerId: 0,
                    itemId: 0,
                    storagePointId: GetCurrentCompanyId(),
                    batchId: 0,
                    memo: string.Empty,
                    currencyId: 0,
                    amountCurrency: 0,
                    exchangeRate: 0,
                    elementCode: lines[index].elementCode,
                    costCenterId: lines[index].costCenterId);
            }

            return entryId;
        }

        static long GetCurrentCompanyId()
        {
            // No current company, or any exception while reading it, yields 0.
            try { return BusinessDomain.CurrentCompany != null ? BusinessDomain.CurrentCompany.Id : 0; }
            catch { return 0; }
        }
    }
}
