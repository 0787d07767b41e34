/*
 * Closes an accounting period at a date: it deletes documents location by location, then posts
 * balancing documents dated at that date that put back the effect of the deletes on stock, partner
 * debt and cash-book balances. RunClosing drives this in phases: read location ids, delete
 * reservations, run one pass per location, then a final pass across all locations with cleanup.
 * Each phase runs through DataHelper.FireAndForget in a worker that joins the caller's transaction
 * context, while the calling thread polls an AutoResetEvent every 50 ms and calls wait. Snapshots
 * taken before the deletes are compared with values read afterwards by DeleteTransfers and the
 * Get...Differences helpers, and MakeBalanceOperations and the Create... helpers post the
 * differences. A worker's exception is logged, stored and rethrown on the calling thread, and a
 * signalled stopWork ends the run after the current step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using static Warehouse.AdvancedOperations.Business.Configuration;

internal sealed partial class PeriodCloser
{
    /// <summary>
    /// Passed to every delete and read call as the cut-off, and used as the date of every balancing
    /// document created here.
    /// </summary>
    private readonly DateTime _date;

    /// <summary>
    /// Set from the forSuperIntendent argument. When true, only locations that pass CanUseLocation
    /// are closed, balancing documents get user 1 and payments get a dated description; when false,
    /// the user is -100 and the description is empty. It is also passed on to the delete calls.
    /// </summary>
    private readonly bool _fromLocalDbToTrafficStudio;

    private readonly bool _deleteSales;

    /// <summary>
    /// Passed to both DeletePayableOperationsBefore and DeleteNonPayableOperations.
    /// </summary>
    private readonly bool _deletePayments;

    /// <summary>
    /// Besides being passed to DeletePayableOperationsBefore, this flag decides the ECR receipts
    /// step, which runs only when it is false.
    /// </summary>
    private readonly bool _deleteOperationsInvolvedInMoneyTransactionsAsWell;

    public PeriodCloser(DateTime date, bool forSuperIntendent, bool deleteSales, bool deletePayments, bool deleteOperationsInvolvedInMoneyTransactionsAsWell)
    {
        _date = date;
        _fromLocalDbToTrafficStudio = forSuperIntendent;
        _deleteSales = deleteSales;
        _deletePayments = deletePayments;
        _deleteOperationsInvolvedInMoneyTransactionsAsWell = deleteOperationsInvolvedInMoneyTransactionsAsWell;
    }

    /// <summary>
    /// State shared between the calling thread and the worker lambdas. The caller waits for each
    /// worker to signal before it starts the next one, so values written in one phase are in place
    /// for the later ones.
    /// </summary>
    private sealed class WorkSetup
    {
        /// <summary>
        /// Captured on the calling thread so that each worker can make it current and run its
        /// DbTransactions in the same context.
        /// </summary>
        public TransactionContext TransactionContext;

        /// <summary>
        /// Null until the first phase fills it, and every later phase iterates over it.
        /// </summary>
        public long[] LocationsIds;

        /// <summary>
        /// Each worker Sets it in its finally block, so the caller's wait loop ends whether the
        /// work completed, threw or stopped early.
        /// </summary>
        public AutoResetEvent AutoResetEvent;

        public bool UseLots;

        /// <summary>
        /// Null until it is first read. If the read also returns null, partner debt and cash-book
        /// balancing are skipped in every phase.
        /// </summary>
        public DateTime? LastPaymentMomentAtDate;

        /// <summary>
        /// Pairs of partner id and debt, read at the last payment moment before the first
        /// location's deletes. It is read only once and then serves as the "before" side of every
        /// debt comparison.
        /// </summary>
        public List<ObjectsContainer<long, double>> PartnersDebt;

        /// <summary>
        /// Holds the amount, an int that CreateCashBookAmount multiplies into the payment sign, the
        /// payment account id, the turnover type id and the payment type id. Like PartnersDebt, it
        /// is read once before the deletes and reused.
        /// </summary>
        public List<ObjectsContainer<double, int, long, long, long>> CashBookBalances;
    }

    #region RunClosing

    /// <summary>
    /// Runs the phases in a fixed order on worker threads. statusChanged and progressChanged are
    /// called from both the caller and the workers. wait is called on the calling thread every 50
    /// ms while a worker runs. refreshWork and done bracket each DbTransaction block. The method
    /// returns after reporting "Interrupted" when stopWork is set between phases, and throws,
    /// wrapping the worker's exception, when a phase failed.
    /// </summary>
    public void RunClosing(ManualResetEvent stopWork, Action<string> statusChanged, Action<double, string> progressChanged, Action wait, Action refreshWork, Action done)
    {
        DataProvider dataProvider = BusinessDomain.DataAccessProvider;
        // The original timeout is saved so that the finally block can restore it after the
        // temporary raise.
        int commandTimeout = dataProvider.CommandTimeout;

        // Only workers assign it, and the caller reads it only after the event is signalled. A
        // non-null value stops the run before the next phase starts.
        Exception exception = null;
        try
        {
            // The timeout is raised thousandfold for the long deletes, so 30 becomes 30000. The
            // finally block restores it even after an exception or an early return.
            dataProvider.CommandTimeout *= 1000;

            #region Setup of the work
            // LocationsIds starts as null on purpose; the next phase fills it.
            var setup = new WorkSetup
            {
                TransactionContext = TransactionContext.GetCurrent(dataProvider),

                LocationsIds = default(long[])
            };
            #endregion Setup of the work

            statusChanged(Translator.GetString("Please wait"));
            progressChanged(0.0, string.Empty);

            // The event starts unsignalled, so the first wait loop blocks until the worker calls
            // Set.
            setup.AutoResetEvent = new AutoResetEvent(false);

            #region Get locations ids
            // This phase reads the ids of locations used before the date and keeps those that
            // CanUseLocation accepts. It does no writes, so it opens no DbTransaction.
            DataHelper.FireAndForget(() =>
            {
                try
                {
                    // Every worker joins the caller's transaction context on entry and clears it
                    // in finally, so the thread it ran on does not keep the context.
                    TransactionContext.SetCurrent(setup.TransactionContext, dataProvider);
                    setup.LocationsIds = DataProviderExtender.GetUsedLocationIdsBefore(_date).Where(locationId => CanUseLocation(locationId)).ToArray();
                }
                catch (Exception ex)
                {
                    ErrorHandling.LogException(ex);
                    exception = ex;
                }
                finally
                {
                    setup.AutoResetEvent.Set();
                    TransactionContext.SetCurrent(null, dataProvider);
                }
            });
            while (!setup.AutoResetEvent.WaitOne(50)) wait();

            // The wrapper message is generic; the worker's exception is carried as the
            // InnerException.
            if (exception != null) throw new Exception("error", exception);
            // WaitOne(1) is a near-immediate poll of the stop signal. A stop requested during a
            // phase is acted on here, after the worker has finished.
            if (stopWork.WaitOne(1))
            {
                progressChanged(100, Translator.GetString("Interrupted"));
                return;
            }
            #endregion Get locations ids

            #region Delete reservations
            statusChanged(Translator.GetString("Delete reservations started"));
            progressChanged(0.0, string.Empty);

            // WaitOne already returned the event to unsignalled when it succeeded; Reset makes
            // sure the new phase also starts unsignalled.
            setup.AutoResetEvent.Reset();
            DataHelper.FireAndForget(() =>
            {
                try
                {
                    TransactionContext.SetCurrent(setup.TransactionContext, dataProvider);

                    // The deletes are kept only if transaction.Complete is reached inside the
                    // using block.
                    using (var transaction = new DbTransaction(dataProvider, IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            refreshWork();
                            // stopWork is passed in so the delete can end partway through.
                            DataProviderExtender.DeleteOperationNumberReservations(stopWork);
                            transaction.Complete();
                        }
                        finally
                        {
                            // done runs whether or not Complete was reached, pairing with the
                            // refreshWork call above.
                            done();
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorHandling.LogException(ex);
                    exception = ex;
                }
                finally
                {
                    setup.AutoResetEvent.Set();
                    TransactionContext.SetCurrent(null, dataProvider);
                }
            });
            while (!setup.AutoResetEvent.WaitOne(50)) wait();

            if (exception != null) throw new Exception("error", exception);
            if (stopWork.WaitOne(1))
            {
                progressChanged(100, Translator.GetString("Interrupted"));
                return;
            }
            #endregion Delete reservations

            // This value is read once for all locations and for the final phase. It decides
            // whether availability lines are matched and posted with lots.
            setup.UseLots = BusinessDomain.AppConfiguration.ItemsManagementUseLots;

            #region Foreach location do
            // Each location runs in its own worker and its own transaction. When a later location
            // fails or stops, the earlier locations have already reached Complete.
            for (var i = 0; i < setup.LocationsIds.Length; i++)
            {
                var locationId = setup.LocationsIds[i];
                var location = Location.Cache.GetById(locationId);
                // The status shows the location's name, or a fallback text when the id is not
                // found in Location.Cache.
                statusChanged(string.Format(Translator.GetString(StringResolver.ResolveString(-1290997012)), location != null ? location.Name : StringResolver.ResolveString(-1290940752)));
                setup.AutoResetEvent.Reset();
                // The lambda captures the loop variable i, which the loop shares across
                // iterations. It reads the right value because the loop does not advance until
                // this worker has signalled.
                DataHelper.FireAndForget(() =>
                {
                    try
                    {
                        TransactionContext.SetCurrent(setup.TransactionContext, dataProvider);

                        using (var transaction = new DbTransaction(dataProvider, IsolationLevel.ReadCommitted))
                        {
                            try
                            {
                                refreshWork();

                                // Progress is (i + k / 13.0) * 90 / N, which spreads the first 90%
                                // across N locations. For example, with N = 4 and i = 0, this step
                                // gives (0 + 0.077) * 22.5 ≈ 1.73.
                                progressChanged((i + 1 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Get operations availability.."));
                                // This is the stock snapshot for this location taken before its
                                // deletes. DeleteTransfers later subtracts a reading taken after
                                // them.
                                var operationItemAvailability = DataProviderExtender.GetOperationsAvailabilityAt(_date, setup.UseLots, new[] { locationId });
                                // Returning here leaves the lambda without calling Complete. The
                                // inner finally still calls done, and the outer check then reports
                                // "Interrupted".
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged((i + 2 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Getting partners debt.."));
                                // Only the first location that reaches this step performs the
                                // read, before its own deletes; later locations reuse the value.
                                if (!setup.LastPaymentMomentAtDate.HasValue) setup.LastPaymentMomentAtDate = DataProviderExtender.GetLastPaymentDateForOperationsAt(_date);
                                // The debt snapshot needs a last payment moment; when there is
                                // none, it stays null and debt balancing is skipped.
                                if (setup.PartnersDebt == null && setup.LastPaymentMomentAtDate.HasValue) setup.PartnersDebt = DataProviderExtender.GetPartnersDebtAt(setup.LastPaymentMomentAtDate.Value);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged((i + 3 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Getting partners debt.."));
                                // The cash-book snapshot follows the same read-once rule and is
                                // taken before this location's deletes.
                                if (setup.CashBookBalances == null && setup.LastPaymentMomentAtDate.HasValue) setup.CashBookBalances = DataProviderExtender.GetCashBookPaymentBalancesAt(setup.LastPaymentMomentAtDate.Value);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged((i + 4 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Delete payable operations.."));
                                // The three flags chosen by the caller decide which payable
                                // operations are deleted for this location.
                                DataProviderExtender.DeletePayableOperationsBefore(_date, _deleteSales, _deletePayments, _deleteOperationsInvolvedInMoneyTransactionsAsWell, locationId, _fromLocalDbToTrafficStudio, stopWork);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                // With N = 4 and i = 1, this step reports (1 + 0.385) * 22.5 ≈
                                // 31.15.
                                progressChanged((i + 5 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Delete non payable operations.."));
                                DataProviderExtender.DeleteNonPayableOperations(_date, _deletePayments, locationId, _fromLocalDbToTrafficStudio, stopWork);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged((i + 6 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Delete sales of closed consignments.."));
                                DataProviderExtender.DeleteSalesOfClosedConsignments(_date, locationId, _fromLocalDbToTrafficStudio, stopWork);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged((i + 7 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Delete cash book entries.."));
                                // This step deletes the location's cash-book entries itself and
                                // posts a correction entry when the net balance changed.
                                DeleteCashBookEntries(locationId);

                                progressChanged((i + 8 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString(StringResolver.ResolveString(-1290996591)));
                                // This runs after all of this location's deletes and before
                                // MakeBalanceOperations, because it turns Value5 in the snapshot
                                // into the before-minus-after quantity that the stock taking
                                // posts.
                                DeleteTransfers(operationItemAvailability, new[] { locationId });
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged((i + 9 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Make balance operations.."));
                                // Posts one stock taking for this location from the differences
                                // left in the snapshot.
                                MakeBalanceOperations(setup.UseLots, operationItemAvailability, new[] { locationId });
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                // The current debt is compared against the same snapshot taken
                                // before the first location's deletes.
                                if (setup.PartnersDebt != null && setup.LastPaymentMomentAtDate.HasValue)
                                {
                                    progressChanged((i + 10 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Make balance documents.."));
                                    var paymentsAmounts = GetPartnersDebtDifferences(setup.PartnersDebt, setup.LastPaymentMomentAtDate.Value);
                                    if (stopWork.WaitOne(1))
                                    {
                                        return;
                                    }

                                    progressChanged((i + 11 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Make balance documents.."));
                                    // For each partner whose debt changed, this posts one advance
                                    // payment for the rounded difference.
                                    CreatePartnersDebtPayments(paymentsAmounts);
                                    if (stopWork.WaitOne(1))
                                    {
                                        return;
                                    }
                                }

                                if (setup.CashBookBalances != null && setup.LastPaymentMomentAtDate.HasValue)
                                {
                                    progressChanged((i + 12 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Make balance documents.."));
                                    // The current cash-book balances are compared against the
                                    // snapshot taken before the first location's deletes.
                                    var cashBookPaymentsAmounts = GetCashBookAmountDifferences(setup.CashBookBalances, setup.LastPaymentMomentAtDate.Value);
                                    if (stopWork.WaitOne(1))
                                    {
                                        return;
                                    }

                                    progressChanged((i + 13 / 13.0) * 90.0 / setup.LocationsIds.Length, Translator.GetString("Make balance documents.."));
                                    // For each cash-book key whose balance changed, this posts one
                                    // advance payment for the rounded difference.
                                    CreateCashBookAmount(cashBookPaymentsAmounts);
                                    if (stopWork.WaitOne(1))
                                    {
                                        return;
                                    }
                                }
                                // Complete is reached only when no stop was seen, and it commits
                                // this location's deletes and balancing documents together.
                                transaction.Complete();
                            }
                            finally
                            {
                                done();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorHandling.LogException(ex);
                        exception = ex;
                    }
                    finally
                    {
                        setup.AutoResetEvent.Set();
                        TransactionContext.SetCurrent(null, dataProvider);
                    }
                });
                while (!setup.AutoResetEvent.WaitOne(50)) wait();

                // A failure in any location ends the run here, before the next location starts.
                if (exception != null) throw new Exception("error", exception);
                if (stopWork.WaitOne(1))
                {
                    progressChanged(100, Translator.GetString("Interrupted"));
                    return;
                }
            }
            #endregion Foreach location do

            #region Delete advances..
            // The final phase is one worker that runs three transactions in sequence and then
            // optimises the database.
            statusChanged(Translator.GetString("Making balance operations.."));
            setup.AutoResetEvent.Reset();
            DataHelper.FireAndForget(() =>
            {
                try
                {
                    TransactionContext.SetCurrent(setup.TransactionContext, dataProvider);

                    using (var transaction = new DbTransaction(dataProvider, IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            refreshWork();

                            // When no location was selected the loop never ran, so the payment
                            // moment and snapshots are read here; otherwise the values from the
                            // loop are reused.
                            if (!setup.LastPaymentMomentAtDate.HasValue) setup.LastPaymentMomentAtDate = DataProviderExtender.GetLastPaymentDateForOperationsAt(_date);
                            progressChanged(90.5, Translator.GetString("Getting partners debt.."));
                            if (setup.PartnersDebt == null && setup.LastPaymentMomentAtDate.HasValue) setup.PartnersDebt = DataProviderExtender.GetPartnersDebtAt(setup.LastPaymentMomentAtDate.Value);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            progressChanged(91.0, Translator.GetString("Getting partners debt.."));
                            if (setup.CashBookBalances == null && setup.LastPaymentMomentAtDate.HasValue) setup.CashBookBalances = DataProviderExtender.GetCashBookPaymentBalancesAt(setup.LastPaymentMomentAtDate.Value);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            progressChanged(91.5, Translator.GetString("Get operations availability.."));
                            // This time the availability snapshot covers all selected locations in
                            // one read.
                            var operationItemAvailability = DataProviderExtender.GetOperationsAvailabilityAt(_date, setup.UseLots, setup.LocationsIds);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            progressChanged(92.0, Translator.GetString("Delete transfers between locations.."));
                            // Transfers between locations are deleted only here, once the
                            // per-location passes are done, across all selected locations
                            // together.
                            DataProviderExtender.DeleteTransfers(_date, setup.LocationsIds, _fromLocalDbToTrafficStudio, stopWork);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            progressChanged(92.5, Translator.GetString(StringResolver.ResolveString(-1290996591)));
                            // This adjusts the all-location snapshot to the stock change caused by
                            // the transfer deletes.
                            DeleteTransfers(operationItemAvailability, setup.LocationsIds);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            progressChanged(93.0, Translator.GetString("Make balance operations.."));
                            // Posts one stock taking per location that has nonzero differences.
                            MakeBalanceOperations(setup.UseLots, operationItemAvailability, setup.LocationsIds);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            // Debt and cash balancing are repeated after the transfer deletes,
                            // against the same snapshots.
                            if (setup.PartnersDebt != null && setup.LastPaymentMomentAtDate.HasValue)
                            {
                                progressChanged(93.5, Translator.GetString("Make balance documents.."));
                                var paymentsAmounts = GetPartnersDebtDifferences(setup.PartnersDebt, setup.LastPaymentMomentAtDate.Value);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged(94.0, Translator.GetString("Make balance documents.."));
                                CreatePartnersDebtPayments(paymentsAmounts);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }
                            }

                            if (setup.CashBookBalances != null && setup.LastPaymentMomentAtDate.HasValue)
                            {
                                progressChanged(94.5, Translator.GetString("Make balance documents.."));
                                var cashBookPaymentsAmounts = GetCashBookAmountDifferences(setup.CashBookBalances, setup.LastPaymentMomentAtDate.Value);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged(95.0, Translator.GetString("Make balance documents.."));
                                CreateCashBookAmount(cashBookPaymentsAmounts);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }
                            }
                            // This commits the transfer deletes and their balancing documents
                            // before the advances are touched.
                            transaction.Complete();
                        }
                        finally
                        {
                            done();
                        }
                    }

                    // The second transaction deletes advances and then repeats debt and cash
                    // balancing, so that their effect is offset in the same commit.
                    using (var transaction = new DbTransaction(dataProvider, IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            refreshWork();
                            progressChanged(93.6, Translator.GetString("Delete advances.."));
                            // Advances are deleted for all locations by date, without a location
                            // filter.
                            DataProviderExtender.DeleteAdvances(_date, stopWork);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            if (setup.PartnersDebt != null && setup.LastPaymentMomentAtDate.HasValue)
                            {
                                progressChanged(94.2, Translator.GetString("Make balance documents.."));
                                var paymentsAmounts = GetPartnersDebtDifferences(setup.PartnersDebt, setup.LastPaymentMomentAtDate.Value);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged(94.8, Translator.GetString("Make balance documents.."));
                                CreatePartnersDebtPayments(paymentsAmounts);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }
                            }

                            if (setup.CashBookBalances != null && setup.LastPaymentMomentAtDate.HasValue)
                            {
                                progressChanged(95.4, Translator.GetString("Make balance documents.."));
                                var cashBookPaymentsAmounts = GetCashBookAmountDifferences(setup.CashBookBalances, setup.LastPaymentMomentAtDate.Value);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }

                                progressChanged(96.0, Translator.GetString("Make balance documents.."));
                                CreateCashBookAmount(cashBookPaymentsAmounts);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }
                            }
                            transaction.Complete();
                        }
                        finally
                        {
                            done();
                        }
                    }

                    // The third transaction holds deletes that get no balancing documents.
                    using (var transaction = new DbTransaction(dataProvider, IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            refreshWork();
                            // ECR receipts are kept when operations involved in money transactions
                            // are also being deleted.
                            if (_deleteOperationsInvolvedInMoneyTransactionsAsWell == false)
                            {
                                progressChanged(96.8, Translator.GetString("Delete ECR receipts.."));
                                DataProviderExtender.DeleteECRReceipts(_date, stopWork);
                                if (stopWork.WaitOne(1))
                                {
                                    return;
                                }
                            }

                            progressChanged(97.6, Translator.GetString("Delete application log entries.."));
                            DataProviderExtender.DeleteApplicationLogEntries(_date, stopWork);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            progressChanged(98.4, Translator.GetString("Delete transformations.."));
                            DataProviderExtender.DeleteTransformations(_date, stopWork);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            progressChanged(99.2, Translator.GetString("Delete items prices history.."));
                            DataProviderExtender.DeleteItemsPricesHistory(_date, stopWork);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            progressChanged(100.0, Translator.GetString("Making balance operations.."));
                            // Artifacts are the last deletion before commit; the status text here
                            // is a translated string, not a step name.
                            DataProviderExtender.DeleteArtifacts(_date, stopWork);
                            if (stopWork.WaitOne(1))
                            {
                                return;
                            }

                            // An early return in this block skips Complete for these deletes only;
                            // the first two transactions are already complete.
                            transaction.Complete();
                        }
                        finally
                        {
                            done();
                        }
                    }

                    // This runs outside any DbTransaction, and it runs only when none of the three
                    // blocks returned on a stop.
                    DataProviderExtender.OptimizeDatabaseAfterDelete();
                }
                catch (Exception ex)
                {
                    ErrorHandling.LogException(ex);
                    exception = ex;
                }
                finally
                {
                    setup.AutoResetEvent.Set();
                    TransactionContext.SetCurrent(null, dataProvider);
                }
            });
            while (!setup.AutoResetEvent.WaitOne(50)) wait();

            // There is no stop check after this phase, so the finishing progress message always
            // follows a phase without error.
            if (exception != null) throw new Exception("error", exception);
            progressChanged(100.0, Translator.GetString(StringResolver.ResolveString(-1290997048)));
            #endregion Delete advances..
        }
        finally
        {
            // Restores the timeout saved at entry, on every exit path.
            dataProvider.CommandTimeout = commandTimeout;
        }
    }
    #endregion RunClosing

    #region CanUseLocation
    /// <summary>
    /// This filter applies only to the run flagged by _fromLocalDbToTrafficStudio; otherwise every
    /// location used before the date is kept.
    /// </summary>
    private bool CanUseLocation(long locationId)
    {
        if (!_fromLocalDbToTrafficStudio) return true;

        string error = null;
        string warning = null;
        // The error and warning texts are discarded, and only the boolean result decides.
        return BusinessDomain.CanUseLocationInOperation(null, locationId, out error, out warning);
    }
    #endregion CanUseLocation

    #region CreateCashBookAmount
    /// <summary>
    /// Turns each cash-book balance difference into one advance payment to partner 1 at the closing
    /// date, keeping the difference's account, turnover type and payment type.
    /// </summary>
    void CreateCashBookAmount(List<ObjectsContainer<double, int, long, long, long>> cashBookPaymentsAmounts)
    {
        var user = _fromLocalDbToTrafficStudio ? 1 : -100;

        Location currentLocation = null;
        // When no location is locked, the payment's LocationId is -100.
        Location.TryGetLocked(out currentLocation);

        // The description carries a translated text with the closing date formatted as dd/MM/yyyy
        // HH:mm, and it is empty when the flag is false.
        var description = _fromLocalDbToTrafficStudio ? string.Format(Translator.GetString("Делба на їай перевтмба на оулшвйф {0}"), _date.ToString("dd/MM/yyyy HH:mm")) : string.Empty;

        foreach (var matrix in cashBookPaymentsAmounts)
        {
            // The amount is rounded to balance-amount precision, and differences that round to
            // zero produce no payment.
            var quantity = Currency.Round(matrix.Value1, PriceType.BalanceAmount);
            if (Number.IsZero(quantity)) continue;

            // The sign is the opposite of the difference, multiplied by Value2. For example, 30
            // with Value2 = 1 gives Sign -1 and an outgoing payment of 30, while Value2 = -1 gives
            // Sign 1 and an incoming payment.
            var sign = -Math.Sign(quantity);
            var payment = new Payment
            {
                PartnerId = 1,
                Mode = PaymentMode.Advance,
                Date = _date,
                Description = description,
                LocationId = currentLocation == null ? -100 : currentLocation.Id,
                Quantity = Math.Abs(quantity),
                Sign = matrix.Value2 * sign,
                PaymentAccountId = matrix.Value3,
                TurnoverTypeId = matrix.Value4,
                TypeId = (int) matrix.Value5,
                UserId = user,
                WorkstationId = BusinessDomain.CurrentWorkstation?.Id
            };
            // The operation type follows the final Sign, after Value2 has been applied.
            payment.CommitAdvance(payment.Sign > 0 ? OperationType.IncomingPayment : OperationType.OutgoingPayment);
        }
    }
    #endregion CreateCashBookAmount

    #region CreatePartnersDebtPayments
    /// <summary>
    /// Turns each partner debt difference into one cash advance payment for that partner at the
    /// closing date.
    /// </summary>
    void CreatePartnersDebtPayments(List<ObjectsContainer<long, double>> partnersDebtPayments)
    {
        var user = _fromLocalDbToTrafficStudio ? 1 : -100;

        Location currentLocation = null;
        Location.TryGetLocked(out currentLocation);
        
        var description = _fromLocalDbToTrafficStudio ? string.Format(Translator.GetString("Делба на їай перевтмба на оулшвйф {0}"), _date.ToString("dd/MM/yyyy HH:mm")) : string.Empty;
        foreach (var matrix in partnersDebtPayments)
        {
            // The amount is rounded to balance-amount precision, and zero differences are skipped.
            var quantity = Currency.Round(matrix.Value2, PriceType.BalanceAmount);
            if (Number.IsZero(quantity)) continue;

            // For example, a difference of 40 gives sign -1, an Outgoing turnover, Sign -1 and an
            // outgoing payment of 40, while -25 gives an Incoming turnover and an incoming payment
            // of 25.
            var sign = -Math.Sign(quantity);
            var payment = new Payment
            {
                PartnerId = matrix.Value1,
                Mode = PaymentMode.Advance,
                Date = _date,
                Description = description,
                LocationId = currentLocation == null ? -100 : currentLocation.Id,
                TurnoverTypeId = (long) (sign > 0 ? TurnoverType.Incoming : TurnoverType.Outgoing),
                TypeId = 1,
                PaymentAccountId = (long) (PaymentAccount.Cash),
                Quantity = Math.Abs(quantity),
                Sign = sign,
                UserId = user,
                WorkstationId = BusinessDomain.CurrentWorkstation?.Id
            };
            payment.CommitAdvance(payment.Sign > 0 ? OperationType.IncomingPayment : OperationType.OutgoingPayment);
        }
    }
    #endregion CreatePartnersDebtPayments

    #region GetCashBookAmountDifferences
    /// <summary>
    /// Compares the snapshot taken before the deletes with balances read now at the same moment,
    /// and returns snapshot minus current for every key that changed.
    /// </summary>
    List<ObjectsContainer<double, int, long, long, long>> GetCashBookAmountDifferences(List<ObjectsContainer<double, int, long, long, long>> cashBookBalances, DateTime lastPaymentDate)
    {
        // The current balances are keyed on the other four values, and zero amounts are dropped,
        // so a missing key counts as 0. ToDictionary throws if two rows share a key.
        var balanceAtDate = (from cashBookBalance in DataProviderExtender.GetCashBookPaymentBalancesAt(lastPaymentDate)
                             where !Number.IsZero(cashBookBalance.Value1)
                             select cashBookBalance).
                             ToDictionary(balance => new ObjectsContainer<int, long, long, long>(balance.Value2, balance.Value3, balance.Value4, balance.Value5), balance => balance.Value1);

        var balanceDifferences = new List<ObjectsContainer<double, int, long, long, long>>();
        foreach (var cashBookBalance in cashBookBalances)
        {
            var key = new ObjectsContainer<int, long, long, long>(cashBookBalance.Value2, cashBookBalance.Value3, cashBookBalance.Value4, cashBookBalance.Value5);
            // Keys that are present now but absent from the snapshot are never reported, because
            // only snapshot rows are walked.
            var previousBalance = balanceAtDate.TryGetValue(key, out double amount) ? amount : 0;
            // For example, a snapshot amount of 300 and a current amount of 120 give a difference
            // of 180 with the same key values.
            if (!Number.IsEqualTo(previousBalance, cashBookBalance.Value1)) balanceDifferences.Add(new ObjectsContainer<double, int, long, long, long>(cashBookBalance.Value1 - previousBalance, cashBookBalance.Value2, cashBookBalance.Value3, cashBookBalance.Value4, cashBookBalance.Value5));
        }

        return balanceDifferences;
    }
    #endregion GetCashBookAmountDifferences

    #region GetPartnersDebtDifferences
    /// <summary>
    /// Compares the partner debt snapshot with debt read now at the same moment, and returns
    /// snapshot minus current per partner that changed.
    /// </summary>
    private List<ObjectsContainer<long, double>> GetPartnersDebtDifferences(List<ObjectsContainer<long, double>> partnersDebt, DateTime lastPaymentDate)
    {
        // The current debt is keyed by partner id, with zero debts dropped, so a partner absent
        // now counts as 0. Duplicate partner ids would make ToDictionary throw.
        var debtAtDate = (from partner in DataProviderExtender.GetPartnersDebtAt(lastPaymentDate)
                          where !Number.IsZero(partner.Value2)
                          select partner).
                          ToDictionary(partner => partner.Value1, partner => partner.Value2);

        var debtDifferences = new List<ObjectsContainer<long, double>>();
        foreach (var partnerDebt in partnersDebt)
        {
            var previousPartnerDebt = debtAtDate.TryGetValue(partnerDebt.Value1, out double debt) ? debt : 0;
            // For example, a snapshot debt of 120 and a current debt of 80 give 40 for that
            // partner. Partners whose debt is now nonzero but who are absent from the snapshot are
            // not listed.
            if (!Number.IsEqualTo(previousPartnerDebt, partnerDebt.Value2)) debtDifferences.Add(new ObjectsContainer<long, double>(partnerDebt.Value1, partnerDebt.Value2 - previousPartnerDebt));
        }
        return debtDifferences;
    }
    #endregion GetPartnersDebtDifferences

    #region DeleteTransfers
    /// <summary>
    /// Despite the name, this method deletes nothing. It rewrites Value5 of each snapshot line in
    /// place to the quantity lost since the snapshot, which MakeBalanceOperations then reads.
    /// </summary>
    void DeleteTransfers(List<ObjectsContainer<long, long, double, double, double, long, string>> operationItemAvailability, long[] locationIds)
    {
        // Stock is re-read after the deletes for the same locations, keeping only lines with
        // nonzero Value5.
        var balanceOperationsAtDate = DataProviderExtender.GetOperationsAvailabilityAt(_date, BusinessDomain.AppConfiguration.ItemsManagementUseLots, locationIds).Where(active => !Number.IsZero(active.Value5)).ToList();
        foreach (var locationId in locationIds)
        {
            var locationOperations = operationItemAvailability.Where(operation => operation.Value1 == locationId);
            foreach (var operation in locationOperations)
            {
                // A line matches on location, item, equal price, lot id and lot, and only the
                // first match is used. With 10 before and 4 after, Value5 becomes 6; with no
                // match, Value5 keeps its full snapshot value.
                var balanceOperation = balanceOperationsAtDate.FirstOrDefault(balance => balance.Value1 == locationId && balance.Value2 == operation.Value2 && Number.IsEqualTo(balance.Value3, operation.Value3) && balance.Value6 == operation.Value6 && Lot.CompareLots(balance.Value7, operation.Value7));
                if (balanceOperation != null) operation.Value5 -= balanceOperation.Value5; //inventory's quantity at date - summary item quantity - results: new inventory or deficit
            }
        }
    }
    #endregion DeleteTransfers

    #region DeleteCashBookEntries
    /// <summary>
    /// Deletes the location's cash-book entries before the date and posts one entry at the date
    /// that restores the net balance they carried.
    /// </summary>
    private void DeleteCashBookEntries(long locationId)
    {
        var cashBalances = DataProviderExtender.GetCashBookBalances(locationId);
        DataProviderExtender.DeleteCashBookEntries(_date, locationId);
        var newCashBalances = DataProviderExtender.GetCashBookBalances(locationId);
        // The change in the first balance minus the change in the second gives the amount. For
        // example, (500, 200) before and (100, 50) after give 400 - 150 = 250.
        var fakeCorrectionAmount = (cashBalances.Value1 - newCashBalances.Value1) - (cashBalances.Value2 - newCashBalances.Value2);
        // When the removed amounts cancel out, no correction entry is posted.
        if (Number.IsZero(fakeCorrectionAmount)) return;

        var user = _fromLocalDbToTrafficStudio ? 1 : -100;
        // A positive amount becomes an Income entry and a negative one an Expense entry, each for
        // the absolute amount and stamped with the closing date in its description.
        var record = new CashBookEntry
        {
            Description = Translator.GetString("Manual correction", "PeriodClosing") + ":" + _date,
            Amount = Math.Abs(fakeCorrectionAmount),
            TurnoverType = fakeCorrectionAmount > 0 ? TurnoverType.Income : TurnoverType.Expense,
            LocationId = locationId,
            UserId = user,
            Date = _date
        };
        record.CommitChanges();
    }
    #endregion DeleteCashBookEntries

    /// <summary>
    /// Puts back, at the closing date, the stock the deletes took from each location: one stock
    /// taking per location whose lines are the differences DeleteTransfers left in Value5 (a
    /// positive one brings the quantity in, a negative one takes it out) at the line's price, in
    /// its lot when lots are used.
    /// </summary>
    void MakeBalanceOperations(bool useLots, List<ObjectsContainer<long, long, double, double, double, long, string>> operationItemAvailability, long[] locationIds)
    {
        // Balancing documents get user 1 when the flag is set and -100 otherwise, the same rule
        // the payment helpers use.
        var user = _fromLocalDbToTrafficStudio ? 1 : -100;
        foreach (var locationId in locationIds)
        {
            // Lines with a zero difference are left out, and a location without any differences
            // gets no stock taking.
            var differences = operationItemAvailability.Where(operation => operation.Value1 == locationId && !Number.IsZero(operation.Value5)).ToList();
            if (differences.Count == 0) continue;

            var stockTaking = new StockTakingOperation { LocationId = locationId, Date = _date, UserId = user, LoggedUserId = user };
            foreach (var difference in differences)
            {
                var detail = stockTaking.AddNewDetail();
                detail.ItemId = difference.Value2;
                detail.PriceIn = difference.Value3;
                // The entered quantity keeps its sign, so a negative difference takes stock out.
                detail.EnteredQuantity = difference.Value5;
                if (useLots)
                {
                    detail.LotId = difference.Value6;
                    detail.Lot = difference.Value7;
                }
            }
            // Each location's stock taking is committed on its own, inside the caller's current
            // transaction.
            stockTaking.Commit();
        }
    }
}
