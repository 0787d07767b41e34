/*
 * Switches the primary and secondary currencies of the database and rescales stored amounts to the
 * new primary currency, in a fixed sequence of steps that can resume after a stop or a crash.
 * Progress lives in local configuration: Initialize writes the starting currencies and rate, each
 * step records its name after its work, the date-driven steps also record the last date handled,
 * and Cleanup deletes everything once every step has run. The constructor reloads that state, and
 * IsStepCompleted uses it both to skip finished steps in SwitchCurrencies and to pick the display
 * currencies. SwitchCurrencies runs each step on a background worker inside the caller's
 * transaction context and polls for completion so the UI stays responsive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using static Warehouse.AdvancedOperations.Business.Configuration;


namespace Warehouse.AdvancedOperations.Business.Operations
{
    public class CurrencySwitcher
    {
        /// <summary>
        /// Local configuration keys for the persisted switch state. The stored meaning comes from
        /// use, not from the names: LC_COPY_DATABASE_NAME holds the original primary currency id,
        /// LC_REMOVE_EDIT_PERMISSIONS holds the original secondary id, LC_COPY_DATABASE holds the
        /// last completed step name, and the literal key "CurrencySwitchSomeLocalConfig" holds the
        /// last processed date.
        /// </summary>
        public const string LC_IN_PROGRESS = "CurrencySwitchInProgress";
        public const string LC_SECONDARY_RATE = "CurrencySwitchSecondaryOriginalRate";
        public const string LC_COPY_DATABASE = "CurrencySwitchCopyDatabase";
        public const string LC_COPY_DATABASE_NAME = "CurrencySwitchCopyDatabaseName";
        public const string LC_REMOVE_EDIT_PERMISSIONS = "CurrencySwitchRemoveEditPermissions";

        /// <summary>
        /// Step names saved to configuration. Their order in the array inside IsStepCompleted
        /// defines progress, and SwitchCurrencies queues them in that same order.
        /// </summary>
        public const string STEP_SWAP_CURRENCIES = "SwapCurrencies";
        public const string STEP_UPDATE_OTHER_CURRENCIES = "UpdateOtherCurrencies";
        public const string STEP_UPDATE_PARTNER_CURRENCY = "UpdatePartnerCurrency";
        public const string STEP_UPDATE_GOODS_PRICES = "UpdateGoodsPrices";
        public const string STEP_UPDATE_LOCATION_PRICES = "UpdateLocationPrices";
        public const string STEP_UPDATE_STORE_PRICES = "UpdateStorePrices";
        public const string STEP_UPDATE_PROMOTIONS = "UpdatePromotions";
        public const string STEP_UPDATE_PRICE_RULES = "UpdatePriceRules";
        public const string STEP_UPDATE_ADVANCE_PAYMENTS = "UpdateAdvancePayments";
        public const string STEP_UPDATE_OPERATIONS_AND_PAYMENTS = "UpdateOperationsAndPayments";
        public const string STEP_UPDATE_CASHBOOK = "UpdateCashBook";

        /// <summary>
        /// Read only once, in the constructor. A first run on a fresh instance therefore leaves it
        /// false, so IsStepCompleted reports every step as unfinished for that instance.
        /// </summary>
        private readonly bool inProgress;
        private long originalPrimaryCurrencyId;
        private long originalSecondaryCurrencyId;
        /// <summary>
        /// Rate of the secondary currency before the switch. The stored amounts are scaled with it,
        /// and the swapped secondary receives its inverse.
        /// </summary>
        private double originalSecondaryExchangeRate;
        private double exchangeRate;
        private double invertedExchangeRate;
        /// <summary>
        /// When lastCompletedDate is non-null, the step named here is only partly done, up to and
        /// including that date. When the date is null, the named step is fully done.
        /// </summary>
        private string lastCompletedStep;
        private DateTime? lastCompletedDate;
        /// <summary>
        /// Written by the worker thread in SwitchCurrencies and read by the calling thread after
        /// the step's wait handle is signalled.
        /// </summary>
        private Exception caughtException;


        /// <summary>
        /// Restores state from a switch left unfinished, so a later SwitchCurrencies call continues
        /// where it stopped. An empty or missing date string fails TryParse and leaves
        /// lastCompletedDate null, which marks the saved step as fully done.
        /// </summary>
        public CurrencySwitcher()
        {
            inProgress = LocalConfig.GetBoolValue(LC_IN_PROGRESS, false);
            if (inProgress)
            {
                originalPrimaryCurrencyId = LocalConfig.GetLongValue(LC_COPY_DATABASE_NAME, -1);
                originalSecondaryCurrencyId = LocalConfig.GetLongValue(LC_REMOVE_EDIT_PERMISSIONS, -1);
                originalSecondaryExchangeRate = LocalConfig.GetDoubleValue(LC_SECONDARY_RATE, 0);
                lastCompletedStep = LocalConfig.GetStringValue(LC_COPY_DATABASE, null) ?? string.Empty;
                DateTime tempDate;
                if (DateTime.TryParse(LocalConfig.GetStringValue("CurrencySwitchSomeLocalConfig", null), out tempDate))
                    lastCompletedDate = tempDate;

                exchangeRate = originalSecondaryExchangeRate;
                invertedExchangeRate = 1 / originalSecondaryExchangeRate;
            }
        }


        /// <summary>
        /// Once the swap step is done, the original primary's name and formatting sit on the record
        /// with the original secondary id. Choosing the id by that step therefore always returns
        /// the record that currently shows the original primary currency.
        /// </summary>
        public Currency GetDisplayFromCurrency()
        {
            if (inProgress && IsStepCompleted(STEP_SWAP_CURRENCIES))
                return Currency.GetById(originalSecondaryCurrencyId);
            return Currency.GetById(originalPrimaryCurrencyId);
        }


        /// <summary>
        /// Mirrors GetDisplayFromCurrency and returns the record that currently shows the original
        /// secondary currency.
        /// </summary>
        public Currency GetDisplayToCurrency()
        {
            if (inProgress && IsStepCompleted(STEP_SWAP_CURRENCIES))
                return Currency.GetById(originalPrimaryCurrencyId);
            return Currency.GetById(originalSecondaryCurrencyId);
        }


        /// <summary>
        /// Runs every unfinished step in order, each on a worker thread, reporting "step n of
        /// remaining count" to overallProgressCallback. If a step throws, the error is rethrown
        /// wrapped as "CS_OperationFailed". A stop request ends the run after the current step
        /// without calling Cleanup, so the saved progress allows a later resume.
        /// </summary>
        public void SwitchCurrencies(ManualResetEvent stopEvent, Action<int, int> overallProgressCallback, Action<double, string> stepProgressCallback, Action processUi)
        {
            DataProvider provider = BusinessDomain.DataAccessProvider;
            int provOldSQLCommTimeout = provider.CommandTimeout;
            caughtException = null;
            try
            {
                // Multiplies the timeout to leave room for the long bulk updates, for example 30
                // becomes 30000. The finally block restores the original value.
                provider.CommandTimeout *= 1000;
                // Taken from the calling thread so each worker can join the same transaction
                // context.
                TransactionContext ctx = TransactionContext.GetCurrent(provider);
                if (!inProgress)
                    Initialize();

                // Only unfinished steps are queued. On a resume after four steps, seven remain and
                // progress reads 1/7 through 7/7.
                var steps = new List<Action>();
                if (!IsStepCompleted(STEP_SWAP_CURRENCIES))
                    steps.Add(() => SwapCurrencies(stepProgressCallback));
                if (!IsStepCompleted(STEP_UPDATE_OTHER_CURRENCIES))
                    steps.Add(() => UpdateOtherCurrenciesExchangeRates(stepProgressCallback));
                if (!IsStepCompleted(STEP_UPDATE_PARTNER_CURRENCY))
                    steps.Add(() => UpdatePartnerPreferredCurrency(stepProgressCallback));
                if (!IsStepCompleted(STEP_UPDATE_GOODS_PRICES))
                    steps.Add(() => UpdateGoodsPrices(stepProgressCallback));
                if (!IsStepCompleted(STEP_UPDATE_LOCATION_PRICES))
                    steps.Add(() => UpdateItemLocationPrices(stepProgressCallback));
                if (!IsStepCompleted(STEP_UPDATE_STORE_PRICES))
                    steps.Add(() => UpdateStorePrices(stepProgressCallback));
                if (!IsStepCompleted(STEP_UPDATE_PROMOTIONS))
                    steps.Add(() => UpdatePromotions(stepProgressCallback, processUi, stopEvent));
                if (!IsStepCompleted(STEP_UPDATE_PRICE_RULES))
                    steps.Add(() => UpdatePriceRuleFormulas(stepProgressCallback));
                if (!IsStepCompleted(STEP_UPDATE_ADVANCE_PAYMENTS))
                    steps.Add(() => UpdateAdvancePayments(stepProgressCallback, processUi, stopEvent));
                if (!IsStepCompleted(STEP_UPDATE_OPERATIONS_AND_PAYMENTS))
                    steps.Add(() => UpdateOperationsAndPayments(stepProgressCallback, processUi, stopEvent));
                if (!IsStepCompleted(STEP_UPDATE_CASHBOOK))
                    steps.Add(() => UpdateCashBook(stepProgressCallback, processUi, stopEvent));

                int stepCount = steps.Count;
                int index = 0;
                foreach (Action step in steps)
                {
                    overallProgressCallback(index + 1, stepCount);
                    AutoResetEvent evt = new AutoResetEvent(false);
                    DataHelper.FireAndForget(() =>
                    {
                        try
                        {
                            // The worker thread does not share the caller's context, so the step
                            // must attach to it before it touches the database.
                            TransactionContext.SetCurrent(ctx, provider);
                            step();
                        }
                        catch (Exception e)
                        {
                            ErrorHandling.LogException(e, null, ErrorSeverity.Error);
                            caughtException = e;
                        }
                        finally
                        {
                            evt.Set();
                            TransactionContext.SetCurrent(null, provider);
                        }
                    });

                    // Polls every 50 ms and calls processUi between checks, keeping the UI pumping
                    // while the step runs.
                    while (!evt.WaitOne(50))
                        processUi();

                    if (caughtException != null)
                        throw new Exception("CS_OperationFailed", caughtException);

                    // Checked only between steps. A date-driven step also checks the same event
                    // itself and returns early after the current date.
                    if (stopEvent.WaitOne(1))
                    {
                        stepProgressCallback(100, Translator.GetString("CS_OperationCanceled"));
                        return;
                    }

                    index++;
                }
                // Reached only after every queued step has run, so the persisted state is removed,
                // and the currency cache is cleared so the swapped records load fresh.
                Cleanup();
                Currency.Cache.Clear();

                stepProgressCallback(100, Translator.GetString("CS_OperationSucceeded"));
            }
            catch (Exception ex)
            {
                ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
                throw;
            }
            finally
            {
                provider.CommandTimeout = provOldSQLCommTimeout;
            }
        }


        /// <summary>
        /// Takes the primary as the currency with Id 1 and the secondary from Currency.Secondary.
        /// It refuses to start if either is missing or if the secondary rate is within 0.0001 of 1.
        /// It then persists the in-progress flag, ids, rate and an empty progress marker before any
        /// step runs.
        /// </summary>
        private void Initialize()
        {
            Currency primaryCurrency = new List<Currency>(Currency.GetAll()).FirstOrDefault(c => c.Id == 1);
            Currency secondaryCurrency = Currency.Secondary;

            if (primaryCurrency == null || secondaryCurrency == null || Math.Abs(secondaryCurrency.ExchangeRate - 1) < 0.0001)
                throw new InvalidOperationException(Translator.GetString("CS_CannotBegin"));

            originalPrimaryCurrencyId = primaryCurrency.Id;
            originalSecondaryCurrencyId = secondaryCurrency.Id;
            originalSecondaryExchangeRate = secondaryCurrency.ExchangeRate;
            exchangeRate = originalSecondaryExchangeRate;
            // Example: a rate of 2 gives an inverted rate of 0.5.
            invertedExchangeRate = 1 / originalSecondaryExchangeRate;
            lastCompletedStep = string.Empty;
            lastCompletedDate = null;

            LocalConfig.SaveValue(LC_IN_PROGRESS, true);
            LocalConfig.SaveValue(LC_COPY_DATABASE_NAME, originalPrimaryCurrencyId);
            LocalConfig.SaveValue(LC_REMOVE_EDIT_PERMISSIONS, originalSecondaryCurrencyId);
            LocalConfig.SaveValue(LC_SECONDARY_RATE, originalSecondaryExchangeRate);
            LocalConfig.SaveValue(LC_COPY_DATABASE, string.Empty);
            LocalConfig.SaveValue("CurrencySwitchSomeLocalConfig", string.Empty);
        }


        /// <summary>
        /// Compares the positions of the requested step and the last saved step in the fixed order.
        /// Earlier steps count as done. The saved step itself counts as done only when no partial
        /// date is stored. With no saved step, IndexOf gives -1, so no listed step counts as done.
        /// </summary>
        public bool IsStepCompleted(string step)
        {
            if (!inProgress)
                return false;

            string[] steps = {
                STEP_SWAP_CURRENCIES,
                STEP_UPDATE_OTHER_CURRENCIES,
                STEP_UPDATE_PARTNER_CURRENCY,
                STEP_UPDATE_GOODS_PRICES,
                STEP_UPDATE_LOCATION_PRICES,
                STEP_UPDATE_STORE_PRICES,
                STEP_UPDATE_PROMOTIONS,
                STEP_UPDATE_PRICE_RULES,
                STEP_UPDATE_ADVANCE_PAYMENTS,
                STEP_UPDATE_OPERATIONS_AND_PAYMENTS,
                STEP_UPDATE_CASHBOOK
            };

            int lastCompleted = Array.IndexOf(steps, lastCompletedStep);
            int currentStep = Array.IndexOf(steps, step);

            if (currentStep == lastCompleted)
                return lastCompletedDate == null;

            return currentStep < lastCompleted;
        }


        /// <summary>
        /// Updates both the persisted values and the in-memory fields. A date is written in
        /// round-trip "O" format so the constructor can parse it back. Omitting the date marks the
        /// step as fully done.
        /// </summary>
        private void SaveConfigValues(string step, DateTime? date = null)
        {
            LocalConfig.SaveValue(LC_COPY_DATABASE, step);
            LocalConfig.SaveValue("CurrencySwitchSomeLocalConfig", date?.ToString("O") ?? string.Empty);
            lastCompletedStep = step;
            lastCompletedDate = date;
        }


        /// <summary>
        /// Also deletes three keys that this class never writes.
        /// </summary>
        private void Cleanup()
        {
            LocalConfig.Delete(LC_IN_PROGRESS);
            LocalConfig.Delete(LC_COPY_DATABASE);
            LocalConfig.Delete("CurrencySwitchSomeLocalConfig");
            LocalConfig.Delete(LC_COPY_DATABASE_NAME);
            LocalConfig.Delete(LC_REMOVE_EDIT_PERMISSIONS);
            LocalConfig.Delete(LC_SECONDARY_RATE);
            LocalConfig.Delete("CurrencySwitchExchangeRateSum");
            LocalConfig.Delete("CurrencySwitchTransferPrimaryCurrency");
            LocalConfig.Delete("CurrencySwitchTransferSecondaryCurrency");
        }


        /// <summary>
        /// Keeps both record ids and exchanges their descriptive data. The primary gets rate 1 and
        /// the former secondary gets the inverse of the old rate, for example rate 4 becomes 0.25.
        /// The step is recorded before the transaction completes.
        /// </summary>
        private void SwapCurrencies(Action<double, string> progressCallback)
        {
            progressCallback(0, Translator.GetString("CS_SwappingCurrencies"));
            using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
            {
                Currency primaryCurrency = Currency.GetById(originalPrimaryCurrencyId);
                Currency secondaryCurrency = Currency.GetById(originalSecondaryCurrencyId);

                if (primaryCurrency == null || secondaryCurrency == null)
                    throw new Exception("Unable to find original currencies while swapping them");

                string primName = primaryCurrency.Name;
                string primDesc = primaryCurrency.Description;
                string primSymFormat = primaryCurrency.SymbolFormat;
                string primUnitName = primaryCurrency.UnitName;
                string primMinorUnitName = primaryCurrency.MinorUnitName;
                // Primary values are copied to locals first because they are overwritten before
                // they are given to the secondary.
                int primMinorUnitDigits = primaryCurrency.MinorUnitDigits;

                primaryCurrency.Name = secondaryCurrency.Name;
                primaryCurrency.Description = secondaryCurrency.Description;
                primaryCurrency.ExchangeRate = 1;
                primaryCurrency.SymbolFormat = secondaryCurrency.SymbolFormat;
                primaryCurrency.UnitName = secondaryCurrency.UnitName;
                primaryCurrency.MinorUnitName = secondaryCurrency.MinorUnitName;
                primaryCurrency.MinorUnitDigits = secondaryCurrency.MinorUnitDigits;

                secondaryCurrency.Name = primName;
                secondaryCurrency.Description = primDesc;
                secondaryCurrency.ExchangeRate = 1 / originalSecondaryExchangeRate;
                secondaryCurrency.SymbolFormat = primSymFormat;
                secondaryCurrency.UnitName = primUnitName;
                secondaryCurrency.MinorUnitName = primMinorUnitName;
                secondaryCurrency.MinorUnitDigits = primMinorUnitDigits;

                primaryCurrency.CommitChanges();
                secondaryCurrency.CommitChanges();

                SaveConfigValues(STEP_SWAP_CURRENCIES);
                tran.Complete();
            }
        }


        /// <summary>
        /// Passes the old secondary rate and both original ids to the data provider extender in one
        /// transaction, then records the step.
        /// </summary>
        private void UpdateOtherCurrenciesExchangeRates(Action<double, string> progressCallback)
        {
            progressCallback(0, Translator.GetString("CS_UpdatingExchangeRates"));
            using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
            {
                Configuration.DataProviderExtender.UpdateAllCurrenciesExchangeRates(exchangeRate, originalPrimaryCurrencyId, originalSecondaryCurrencyId);
                SaveConfigValues(STEP_UPDATE_OTHER_CURRENCIES);
                tran.Complete();
            }
        }


        /// <summary>
        /// Hands both original ids to the data provider extender in one transaction and records the
        /// step.
        /// </summary>
        private void UpdatePartnerPreferredCurrency(Action<double, string> progressCallback)
        {
            progressCallback(0, Translator.GetString("CS_UpdatingPartnerCurrency"));
            using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
            {
                Configuration.DataProviderExtender.UpdatePartnerPreferredCurrency(originalPrimaryCurrencyId, originalSecondaryCurrencyId);
                SaveConfigValues(STEP_UPDATE_PARTNER_CURRENCY);
                tran.Complete();
            }
        }


        /// <summary>
        /// Goods, item location and store prices are each rescaled by the old secondary rate in
        /// their own transaction. A failure therefore leaves the earlier steps committed.
        /// </summary>
        private void UpdateGoodsPrices(Action<double, string> progressCallback)
        {
            progressCallback(0, Translator.GetString("BaseGoodGroup"));
            using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
            {
                Configuration.DataProviderExtender.UpdateGoodsPrices(exchangeRate);
                SaveConfigValues(STEP_UPDATE_GOODS_PRICES);
                tran.Complete();
            }
        }


        private void UpdateItemLocationPrices(Action<double, string> progressCallback)
        {
            progressCallback(0, Translator.GetString("CS_UpdatingItemLocationPrices"));
            using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
            {
                Configuration.DataProviderExtender.UpdateGoodsPropertiesItemLocationPrice(exchangeRate);
                SaveConfigValues(STEP_UPDATE_LOCATION_PRICES);
                tran.Complete();
            }
        }


        private void UpdateStorePrices(Action<double, string> progressCallback)
        {
            progressCallback(0, Translator.GetString("CS_UpdatingStorePrices"));
            using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
            {
                Configuration.DataProviderExtender.UpdateStorePrices(exchangeRate);
                SaveConfigValues(STEP_UPDATE_STORE_PRICES);
                tran.Complete();
            }
        }


        /// <summary>
        /// Works one promotion date per transaction and saves that date after each one, so a stop
        /// or crash resumes with the next date. After the last date it saves the step without a
        /// date to mark it complete.
        /// </summary>
        private void UpdatePromotions(Action<double, string> progressCallback, Action processUi, ManualResetEvent stopEvent)
        {
            List<DateTime> opDates = Configuration.DataProviderExtender.GetPromotionOperationDates();
            // A resume keeps only dates strictly earlier than the saved one. This skips only
            // finished dates when the list runs from newest to oldest.
            if (lastCompletedDate != null && lastCompletedStep == STEP_UPDATE_PROMOTIONS)
                opDates = opDates.Where(on => on < lastCompletedDate.Value).ToList();

            for (int i = 0; i < opDates.Count; i++)
            {
                DateTime date = opDates[i];
                // Example: with four dates, progress is reported as 0, 25, 50 and 75. The final
                // 100 comes from SwitchCurrencies.
                progressCallback(i * 100d / opDates.Count,($"{Translator.GetString("CS_UpdatingPromotions")} {BusinessDomain.GetFormattedDate(date)}"));
                using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
                {
                    Configuration.DataProviderExtender.UpdatePromotionOperationsByDate(date, exchangeRate, originalPrimaryCurrencyId, originalSecondaryCurrencyId, invertedExchangeRate, stopEvent);
                    SaveConfigValues(STEP_UPDATE_PROMOTIONS, date);
                    tran.Complete();
                }
                // Returns with the partial date still saved, so IsStepCompleted keeps reporting
                // this step as unfinished.
                if (stopEvent.WaitOne(1))
                    return;
            }
            SaveConfigValues(STEP_UPDATE_PROMOTIONS);
        }


        /// <summary>
        /// Rescales price rule formulas with the old secondary rate in one transaction and records
        /// the step.
        /// </summary>
        private void UpdatePriceRuleFormulas(Action<double, string> progressCallback)
        {
            progressCallback(0, Translator.GetString("CS_UpdatingPriceRuleFormulas"));
            using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
            {
                Configuration.DataProviderExtender.UpdatePriceRuleFormulas(exchangeRate);
                SaveConfigValues(STEP_UPDATE_PRICE_RULES);
                tran.Complete();
            }
        }


        /// <summary>
        /// Handles advance payments the same way promotions are handled: one transaction per date,
        /// the date saved after each one, and the step saved without a date when the loop ends.
        /// </summary>
        private void UpdateAdvancePayments(Action<double, string> progressCallback, Action processUi, ManualResetEvent stopEvent)
        {
            List<DateTime> advDates = Configuration.DataProviderExtender.GetAdvancePaymentDates();
            if (lastCompletedDate != null && lastCompletedStep == STEP_UPDATE_ADVANCE_PAYMENTS)
                advDates = advDates.Where(on => on < lastCompletedDate.Value).ToList();

            for (int i = 0; i < advDates.Count; i++)
            {
                DateTime date = advDates[i];
                progressCallback(i * 100d / advDates.Count,($"{Translator.GetString("CS_UpdatingAdvancePayments")} {BusinessDomain.GetFormattedDate(date)}"));
                using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
                {
                    Configuration.DataProviderExtender.UpdateAdvancePaymentsByDate(date, exchangeRate, originalPrimaryCurrencyId, originalSecondaryCurrencyId, invertedExchangeRate, stopEvent);
                    SaveConfigValues(STEP_UPDATE_ADVANCE_PAYMENTS, date);
                    tran.Complete();
                }
                if (stopEvent.WaitOne(1))
                    return;
            }
            SaveConfigValues(STEP_UPDATE_ADVANCE_PAYMENTS);
        }


        /// <summary>
        /// Merges operation and payment dates into one newest-first list and handles each date in a
        /// single transaction, so a saved date covers both kinds. Example: operations on Mar 3 and
        /// Mar 1 and payments on Mar 2 and Mar 1 give Mar 3, Mar 2, Mar 1, and only Mar 1 runs both
        /// updates.
        /// </summary>
        private void UpdateOperationsAndPayments(Action<double, string> progressCallback, Action processUi, ManualResetEvent stopEvent)
        {
            List<DateTime> operationDates = Configuration.DataProviderExtender.GetOperationDates(true);
            List<DateTime> paymentDates = Configuration.DataProviderExtender.GetPaymentDates();
            // Union drops duplicate dates, and the descending sort is what the resume filter below
            // relies on.
            List<DateTime> dates = operationDates.Union(paymentDates).OrderByDescending(x => x).ToList();

            if (lastCompletedDate != null && lastCompletedStep == STEP_UPDATE_OPERATIONS_AND_PAYMENTS)
                dates = dates.Where(on => on < lastCompletedDate.Value).ToList();

            for (int i = 0; i < dates.Count; i++)
            {
                DateTime date = dates[i];
                progressCallback(i * 100d / dates.Count,($"{Translator.GetString("CS_UpdatingOperationsAndPayments")} {BusinessDomain.GetFormattedDate(date)}"));

                using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
                {
                    if (operationDates.Contains(date))
                        Configuration.DataProviderExtender.UpdateOperationsByDate(date, exchangeRate, originalPrimaryCurrencyId, originalSecondaryCurrencyId, invertedExchangeRate, stopEvent);
                    if (paymentDates.Contains(date))
                        Configuration.DataProviderExtender.UpdatePaymentsByDate(date, exchangeRate, originalPrimaryCurrencyId, originalSecondaryCurrencyId, invertedExchangeRate, stopEvent);

                    SaveConfigValues(STEP_UPDATE_OPERATIONS_AND_PAYMENTS, date);
                    tran.Complete();
                }
                if (stopEvent.WaitOne(1))
                    return;
            }

            SaveConfigValues(STEP_UPDATE_OPERATIONS_AND_PAYMENTS);
        }


        /// <summary>
        /// Rescales cash book entries one date per transaction with only the old secondary rate.
        /// Progress is saved and resumed as in the other date-driven steps.
        /// </summary>
        private void UpdateCashBook(Action<double, string> progressCallback, Action processUi, ManualResetEvent stopEvent)
        {
            List<DateTime> dates = Configuration.DataProviderExtender.GetCashBookDates();
            if (lastCompletedDate != null && lastCompletedStep == STEP_UPDATE_CASHBOOK)
                dates = dates.Where(on => on < lastCompletedDate.Value).ToList();

            for (int i = 0; i < dates.Count; i++)
            {
                DateTime date = dates[i];
                progressCallback(i * 100d / dates.Count,($"{Translator.GetString("CS_UpdatingCashBook")} {BusinessDomain.GetFormattedDate(date)}"));
                using (DbTransaction tran = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
                {
                    Configuration.DataProviderExtender.UpdateCashBookByDate(date, exchangeRate, stopEvent);
                    SaveConfigValues(STEP_UPDATE_CASHBOOK, date);
                    tran.Complete();
                }
                if (stopEvent.WaitOne(1))
                    return;
            }
            SaveConfigValues(STEP_UPDATE_CASHBOOK);
        }
    }

    
}
