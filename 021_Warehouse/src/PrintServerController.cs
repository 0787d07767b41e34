/*
 * Polls the internal log on a timer for requests a print server driver posts for this logical
 * address, runs them on the local receipt, kitchen or fiscal printer, and writes each answer back
 * into the same log. On each tick TimerCallback loads a batch of entries, offers every entry to
 * the handlers in a fixed order until one claims it, and deletes the ids the handlers queued.
 * Receipt requests can come split into numbered parts across several entries and ticks; the static
 * _chunks map keeps the parts until a request is complete, and then its joined JSON is
 * deserialized and handed on. Fiscal printer commands and deactivation notices go through a
 * separate pair of handlers that return a status. StartPolling starts the ticks and StopPolling
 * ends them, and both share _syncHandle with the callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Business.Entities;
using Warehouse.Business.EventLog;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Hardware.Obrarix;
using Warehouse.Hardware.Obrarix.PrintServer;
using Warehouse.Sync.Common;

internal static partial class PrintServerController {

    #region PRIVATE FIELDS ********************************************************************

    /// <summary>
    /// Held by TimerCallback for a whole tick and by StopPolling while it tears the timer down, so
    /// the timer is never disposed or set to null in the middle of a tick.
    /// </summary>
    private static readonly object _syncHandle = new object();
    /// <summary>
    /// Maps a request key to the parts received so far, each part being a payload and the id of its
    /// log entry. An entry lives across ticks until DeleteInternalLogEntriesList removes it once
    /// the request is answered.
    /// </summary>
    private static readonly Dictionary<string, ObjectsContainer<string, long>[]> _chunks = new Dictionary<string, ObjectsContainer<string, long>[]>();

    /// <summary>
    /// Set only by StartPolling and set back to null only by StopPolling.
    /// </summary>
    private static Timer _timer;
    /// <summary>
    /// Number of entries the last tick loaded but did not queue for deletion; it widens the next
    /// batch so those entries do not crowd out new ones.
    /// </summary>
    private static int _pendingLogEntries;
    /// <summary>
    /// False from StartPolling until the end of the first tick; PendingFiscalPrinterDeactivation
    /// reads it to drop blank entries left from before polling started.
    /// </summary>
    private static bool _internalLogEntriesLoaded;
    /// <summary>
    /// When set, the next tick calls both cancel methods of the device manager and then clears the
    /// flag.
    /// </summary>
    private static bool _pendingFiscalPrinterOperationsChecked;

    #endregion

    #region PRIVATE METHODS *******************************************************************

    /// <summary>
    /// Gives up and turns the print server off when an enabled local device already uses the print
    /// server driver at the same logical address. Otherwise it creates the timer once, so a second
    /// call does not make a second timer. Example: with initialDelay true and a 3 second poll
    /// interval, the first tick comes after 5000 ms and then every 3000 ms.
    /// </summary>
    public static void StartPolling(bool initialDelay) {
        var printServerConfiguration = PrintServerConfiguration.Addin;
        if (Device.GetAll().Any((device) => device.Enabled &&
            device.LogicalAddress == printServerConfiguration.PrintServerLogicalAddress &&
            device.DriverInfo.DriverType == typeof (ObrarixPrintServerDriver))) {
            // a local device already uses the print server driver at this address - disable the print server
            printServerConfiguration.PrintServerEnabled = false;
            return;
        }

        // Reset on every start, so the next first tick again counts as the first one for the
        // deactivation handler.
        _internalLogEntriesLoaded = false;
        if (_timer == null) {
            _timer = new Timer(TimerCallback, null, initialDelay ? 5000 : 0, printServerConfiguration.PrintServerPollInterval*1000);
        }
    }

    /// <summary>
    /// Takes the lock so that it waits for a running tick to finish before stopping and disposing
    /// the timer.
    /// </summary>
    public static void StopPolling() {
        if (_timer == null) return;

        lock (_syncHandle) {
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            _timer.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// Runs one polling pass. TryEnter makes any overlapping tick return at once instead of
    /// queueing behind the one that is running.
    /// </summary>
    private static void TimerCallback(object state) {
        // Try to take the lock. If the lock is held by another thread, then exit immediately.
        if (!Monitor.TryEnter(_syncHandle)) return;

        // StopPolling may have run between this tick being scheduled and the lock being taken; in
        // that case there is no timer to reschedule.
        if (_timer == null) {
            Monitor.Exit(_syncHandle);
            return;
        }

        // Ids of log entries to delete in the finally block, whatever the outcome; handlers add to
        // this list.
        var ids = new List<long>();
        var sql = string.Empty;
        // Fallback used by the finally block if reading the add-in configuration throws, so the
        // timer is still rescheduled, every 3 seconds.
        PrintServerConfiguration printServerConfiguration = new PrintServerConfiguration() {
            PrintServerPollInterval = 3 // seconds
        };
        try {
            // Stops the timer while the batch runs; the finally block restarts it, so ticks do not
            // pile up behind a slow printer.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            // reinit print server configuration
            printServerConfiguration = PrintServerConfiguration.Addin;

            // An early return here still goes through the finally block, so polling continues and
            // simply does nothing until the license is valid.
            var licenseData = PrintServerConfiguration.GetLicenseConsumer();
            if (licenseData == null || licenseData.Status != LicenseConsumerStatus.Valid) {
                // The license is not valid - do nothing
                return;
            }

            if (_pendingFiscalPrinterOperationsChecked) {
                bool jolly = false;
                BusinessDomain.DeviceManager.CancelCollectSalesDataReceipt(ref jolly);
                BusinessDomain.DeviceManager.CancelFiscalReceipt(ref jolly);
                _pendingFiscalPrinterOperationsChecked = false;
            }

            // The logical address is padded to two characters, so "5" becomes "05". The resulting
            // text is both the filter for loading entries and the sessionCookie that every handler
            // puts into its match pattern and into each answer.
            sql = string.Format(StringDecoder.GetString(442639876), printServerConfiguration.PrintServerLogicalAddress.PadLeft(2, '0'));
            // Example: if the last tick loaded 12 entries and queued 4, then _pendingLogEntries is
            // 8 and this tick loads up to 18.
            var maxCount = 10 + _pendingLogEntries;
            var internalLogEntries = InternalLogEntry.GetAll(sql, maxCount);
            // With nothing to do, the finally block still marks entries as loaded and reschedules.
            if (internalLogEntries.Count == 0) return;

            // Handlers are tried in this order and the first that returns true claims the entry;
            // the deactivation handler is last and its result is not used.
            foreach (var internalLogEntry in internalLogEntries) {
                try {
                    if (HandlePendingPrint(internalLogEntry, sql, ids)) continue;
                    if (HandlePendingFiscalPrinter(internalLogEntry, sql, ids)) continue;
                    if (HandlePendingVoucherPrint(internalLogEntry, sql, ids)) continue;
                    if (HandlePendingZReportAddPayment(internalLogEntry, sql, ids)) continue;
                    if (HandlePendingFiscalPrinterAction(internalLogEntry, sql, ids, PendingFiscalPrinterActivation)) continue;
                    HandlePendingFiscalPrinterAction(internalLogEntry, sql, ids, PendingFiscalPrinterDeactivation);
                } catch (Exception) {
                    // The entry that made a handler throw is queued for deletion so it is not
                    // retried on every tick; rethrowing ends the batch, and the outer catch logs
                    // the error.
                    ids.Add(internalLogEntry.Id);
                    throw;
                }
            }

            // Entries that were neither claimed nor finished (parts still waiting, deactivation
            // notices not yet due) stay in the log and are counted here.
            _pendingLogEntries = internalLogEntries.Count - ids.Count;
        } catch (Exception ex) {
            ErrorHandling.LogException(ex);
        } finally {
            // important: regardless of execution result, we exclude make another attempt to process the same ids
            _internalLogEntriesLoaded = true;
            // Ids can include parts from earlier ticks, queued when their request was completed
            // this tick.
            if (ids.Count > 0) InternalLogEntry.Delete(ids.ToArray());
            _timer.Change(printServerConfiguration.PrintServerPollInterval * 1000, printServerConfiguration.PrintServerPollInterval * 1000);
            // Release the lock.
            Monitor.Exit(_syncHandle);
        }
    }

    /// <summary>What a handler of a request that names a fiscal printer command did with the log entry.</summary>
    private enum PendingFiscalPrinterActionStatus {
        /// <summary>
        /// The entry is not this handler's, or it cannot be run yet; it stays in the log and the
        /// next handler is tried.
        /// </summary>
        NoMatch,
        /// <summary>
        /// The command ran or the entry is no longer needed; the entry is deleted.
        /// </summary>
        Processed,
        /// <summary>
        /// The request was invalid or failed and was answered with an error, or was dropped; the
        /// entry is deleted just like Processed.
        /// </summary>
        Removed
    }

    /// <summary>
    /// Takes a request of the kind <paramref name="command"/> once all its parts have come (one whose parts have not all come is
    /// claimed and waits for them), hands it to <paramref name="handle"/> and writes the answer back, with the device error when
    /// there was one, deleting its parts; <paramref name="handle"/> returns false when it answered the request itself.
    /// </summary>
    private static bool HandleRequest<T>(InternalLogEntry internalLogEntry, string sessionCookie, ICollection<long> ids, string command,
        Func<T, string, ObjectsContainer<string, long>[], bool> handle) where T : class {
        var request = DeserializeReceiptChunks<T>(internalLogEntry, command, sessionCookie, out var requestId, out var chunk);
        // A null chunk means the message did not match this command, so the next handler may try
        // it; a non-null chunk means a part was stored and the request is still incomplete, so the
        // entry is claimed but kept.
        if (request == null) return chunk != null;

        ErrorState errorState = null;
        try {
            // Any exception other than HardwareErrorException goes up to TimerCallback, which
            // deletes only the current entry.
            if (!handle(request, requestId, chunk)) return true;
        } catch (HardwareErrorException ex) {
            errorState = ex.Error;
        }
        // Answers with an empty result, plus the device error if there was one, and queues every
        // part of the request for deletion.
        DeleteInternalLogEntriesList(sessionCookie, command, requestId, chunk, ids, errorState, string.Empty);
        return true;
    }

    /// <summary>
    /// A non-fiscal receipt the print server driver sends (under the request name it gives it): a copy that is not for the client
    /// goes to the kitchen printers when there are any, else the receipt is printed on the receipt printer.
    /// </summary>
    private static bool HandlePendingPrint(InternalLogEntry internalLogEntry, string sessionCookie, ICollection<long> ids) {
        return HandleRequest<PrintServerReceipt>(internalLogEntry, sessionCookie, ids, StringDecoder.GetString(442637187), (receipt, requestId, chunk) => {
            var deviceManager = BusinessDomain.DeviceManager;
            // Receipts marked for the client always go to the receipt printer; other receipts go
            // to every kitchen printer, and to the receipt printer only when there are no kitchen
            // printers.
            if (!receipt.ToClient && deviceManager.KitchenPrinters.Count > 0) {
                foreach (var kitchenPrinter in deviceManager.KitchenPrinters)
                    PrintKitchenReceipt(deviceManager, kitchenPrinter, receipt);
            } else {
                PrintNonFiscalReceipt(deviceManager, deviceManager.ConnectCashReceiptPrinter(), receipt);
            }
            return true;
        });
    }

    /// <summary>
    /// A fiscal receipt the print server driver sends for a sale (under the request name it gives it): the sale kept under its
    /// operation id, with the lines of the detail ids it lacks, is printed on the receipt printer with the request's payments.
    /// </summary>
    private static bool HandlePendingFiscalPrinter(InternalLogEntry internalLogEntry, string sessionCookie, ICollection<long> ids) {
        var command = StringDecoder.GetString(442636559);
        return HandleRequest<PrintServerCashReceipt>(internalLogEntry, sessionCookie, ids, command, (receipt, requestId, chunk) => {
            // An operation id that does not parse, or that names no stored sale, leaves an empty
            // sale whose lines all come from the detail ids.
            var sale = long.TryParse(receipt.OperationId, out var operationId) ? Sale.GetById(operationId) ?? new Sale() : new Sale();
            // A true result means the request was already answered with an error or cannot be
            // printed, so returning false stops HandleRequest from answering a second time.
            if (CollectMissingSaleDetails(sessionCookie, command, requestId, chunk, ids, receipt, sale)) return false;

            var options = new FinalizeOperationOptions { Sale = sale, Action = FinalizeAction.PrintFiscal, SilentMode = true };
            foreach (var payment in receipt.Payments)
                options.FinalPayments.Add(new Payment { TypeId = (int) payment.PaymentTypeId, Quantity = payment.Amount });
            BusinessDomain.DeviceManager.FinalizeOperation(options);
            return true;
        });
    }

    /// <summary>A voucher (a receipt of its own, "VoucherPrint") is printed on the receipt printer as a non-fiscal receipt.</summary>
    private static bool HandlePendingVoucherPrint(InternalLogEntry internalLogEntry, string sessionCookie, ICollection<long> ids) {
        return HandleRequest<PrintServerReceipt>(internalLogEntry, sessionCookie, ids, "VoucherPrint", (receipt, requestId, chunk) => {
            PrintNonFiscalReceipt(BusinessDomain.DeviceManager, BusinessDomain.DeviceManager.ConnectCashReceiptPrinter(), receipt);
            return true;
        });
    }

    /// <summary>A payment to add to the day's Z report ("ZReportAddPayment") is registered on the receipt printer as cash in.</summary>
    private static bool HandlePendingZReportAddPayment(InternalLogEntry internalLogEntry, string sessionCookie, ICollection<long> ids) {
        return HandleRequest<PrintServerCashReceiptPayment>(internalLogEntry, sessionCookie, ids, "ZReportAddPayment", (payment, requestId, chunk) => {
            var printer = BusinessDomain.DeviceManager.ConnectCashReceiptPrinter();
            // The cash is registered through TryDeviceCommand, so a device failure surfaces as the
            // HardwareErrorException that HandleRequest turns into the answer.
            BusinessDomain.DeviceManager.TryDeviceCommand(() => printer.RegisterCash(payment.Amount), false, true);
            return true;
        });
    }

    /// <summary>
    /// Adapts a status-returning handler to the bool chain of TimerCallback: Processed and Removed
    /// both queue the entry for deletion, and only NoMatch lets the next handler try.
    /// </summary>
    private static bool HandlePendingFiscalPrinterAction(InternalLogEntry internalLogEntry, string filter, ICollection<long> ids, Func<InternalLogEntry, string, PendingFiscalPrinterActionStatus> handler) {
        var status = handler(internalLogEntry, filter);
        if (status == PendingFiscalPrinterActionStatus.Processed || status == PendingFiscalPrinterActionStatus.Removed ) {
            // either processed, or not valid - delete
            ids.Add(internalLogEntry.Id);
        }
        return status != PendingFiscalPrinterActionStatus.NoMatch;
    }

    /// <summary>
    /// Adds to the sale the lines the receipt lists by detail id that the sale does not have yet,
    /// loading them from the sales that own them. Returns true when the request was answered with
    /// an error or must be skipped, and false when the sale is ready to print.
    /// </summary>
    private static bool CollectMissingSaleDetails(string source, string command, string requestId, ObjectsContainer<string, long>[] chunk, ICollection<long> ids, PrintServerCashReceipt printServerCashReceipt, Sale sale) {
        // Ids of zero or less are ignored. Example: detail ids 7, 8 and 9 against a sale that
        // holds detail 9 leave 7 and 8 missing.
        var missingDetailIds = printServerCashReceipt.DetailIds.Where(detailId => detailId > 0 && sale.Details.All(detail => detail.DetailId != detailId)).ToList();
        if (missingDetailIds.Count == 0) return false;

        var otherDetails = new Dictionary<long, SaleDetail>();
        foreach (var detailId in missingDetailIds) {
            SaleDetail cachedDetail;
            if (otherDetails.TryGetValue(detailId, out cachedDetail)) {
                sale.Details.Add(cachedDetail);
                continue;
            }

            var operationId = Operation.GetIdByDetailId(detailId);
            if (!operationId.HasValue) {
                // No owning operation is found for the detail id, so the request is answered with
                // an error and all its parts are queued for deletion.
                DeleteInternalLogEntriesList(source, command, requestId, chunk, ids, new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.CommunicationProblem), string.Empty);
                return true;
            }
            // An owning operation id of zero or less stops the work with no answer and no
            // deletion.
            if (operationId.Value <= 0) return true;

            var detailsSale = Sale.GetById(operationId.Value);
            if (detailsSale == null) {
                DeleteInternalLogEntriesList(source, command, requestId, chunk, ids, new ErrorState(StringDecoder.GetString(442652688), HardwareErrorSeverity.CommunicationProblem), string.Empty);
                return true;
            }

            foreach (var detail in detailsSale.Details) {
                if (detail.DetailId == detailId) {
                    sale.Details.Add(detail);
                } else {
                    otherDetails[detail.DetailId] = detail;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Prints a receipt as one non-fiscal document, using the printer's own title and key-value
    /// commands when it lists them and otherwise formatting the text to the printer's line width.
    /// </summary>
    private static void PrintNonFiscalReceipt(DeviceManagerBase deviceManager, ICashReceiptPrinterController printer, PrintServerReceipt receipt) {
        deviceManager.TryDeviceCommand(() => {
            printer.OpenNonFiscal(false);
            if (!string.IsNullOrWhiteSpace(receipt.Title)) {
                if (printer.SupportedCommands.Contains(DeviceCommands.PrintTitleNonFiscal)) {
                    printer.PrintTitleNonFiscal(receipt.Title);
                } else {
                    // The title is centered within NonFiscalTextCharsPerLine, padded with spaces.
                    printer.PrintTextNonFiscal(Str.AlignCenter(receipt.Title, printer.NonFiscalTextCharsPerLine, ' '));
                }
            }
            foreach (var line in receipt.Lines) {
                // A line that is neither a key-value line nor a text line is skipped without being
                // printed.
                var keyValueLine = line as PrintServerReceiptLineKeyValue;
                if (keyValueLine != null) {
                    if (printer.SupportedCommands.Contains(DeviceCommands.PrintKeyValueNonFiscal)) {
                        printer.PrintKeyValueNonFiscal(keyValueLine.Key, keyValueLine.Value, keyValueLine.Separator);
                    } else {
                        printer.PrintTextNonFiscal(Str.ToKeyValue(keyValueLine.Key, keyValueLine.Value, printer.NonFiscalTextCharsPerLine, ' '));
                    }
                }
                var textLine = line as PrintServerReceiptLineText;
                if (textLine != null) {
                    printer.PrintTextNonFiscal(textLine.Text);
                }
            }
            printer.CloseNonFiscal();
        }, false, true);
    }

    /// <summary>
    /// Kitchen printers get everything as free text formatted to their line width, and the paper is
    /// cut only when the printer lists that command.
    /// </summary>
    private static void PrintKitchenReceipt(DeviceManagerBase deviceManager, IKitchenPrinterController printer, PrintServerReceipt receipt) {
        deviceManager.TryDeviceCommand(() => {
            if (!string.IsNullOrWhiteSpace(receipt.Title)) {
                printer.PrintFreeText(Str.AlignCenter(receipt.Title, printer.TextCharsPerLine, ' '));
            }
            foreach (var line in receipt.Lines) {
                var keyValueLine = line as PrintServerReceiptLineKeyValue;
                if (keyValueLine != null) {
                    printer.PrintFreeText(Str.ToKeyValue(keyValueLine.Key, keyValueLine.Value, printer.TextCharsPerLine, ' '));
                }
                var textLine = line as PrintServerReceiptLineText;
                if (textLine != null) {
                    printer.PrintFreeText(textLine.Text);
                }
            }
            if (printer.SupportedCommands.Contains(DeviceCommands.PaperCut)) {
                printer.PaperCut();
            }
        }, false, true);
    }

    /// <summary>
    /// Stores one part of a split request and returns the whole deserialized request only once
    /// every part is in; otherwise it returns null. When the message does not match, chunk stays
    /// null, which HandleRequest uses to tell a non-match from an incomplete request.
    /// </summary>
    private static T DeserializeReceiptChunks<T>(InternalLogEntry internalLogEntry, string prefix, string sessionCookie, out string chunkKey, out ObjectsContainer<string, long>[] chunk) where T : class {
        chunkKey = null;
        chunk = null;

        // The pattern combines the command prefix, a shared fragment and sessionCookie, so only
        // entries for this command and this filter text match.
        var matchStr = string.Format(StringDecoder.GetString(442639929), prefix, StringDecoder.GetString(442640018), sessionCookie);
        var match = Regex.Match(internalLogEntry.Message, matchStr);
        if (!match.Success) return null;
        int count;
        if (!int.TryParse(match.Groups[StringDecoder.GetString(442640005)].Value, out count)) return null;
        int index;
        if (!int.TryParse(match.Groups[StringDecoder.GetString(442640048)].Value, out index)) return null;
        // Parts of one request share this key; it later becomes the request id in the answer.
        chunkKey = match.Groups[StringDecoder.GetString(442640044)].Value;
        // The first part seen sets the array size from its count. An index outside that size
        // throws, and TimerCallback then deletes that entry. A repeated index overwrites the
        // earlier part.
        if (_chunks.TryGetValue(chunkKey, out chunk)) {
            chunk[index] = new ObjectsContainer<string, long>(match.Groups[StringDecoder.GetString(442660869)].Value, internalLogEntry.Id);
        } else {
            // Example: for a request in 3 parts whose parts 0 and 2 arrive first, the array is
            // [p0, null, p2] and the call returns null; when part 1 comes later, the request is
            // complete.
            chunk = new ObjectsContainer<string, long>[count];
            chunk[index] = new ObjectsContainer<string, long>(match.Groups[StringDecoder.GetString(442660869)].Value, internalLogEntry.Id);
            _chunks[chunkKey] = chunk;
        }
        if (chunk.Any(c => c == null)) return null;

        // Payloads are joined in index order, not in the order they arrived.
        var json = string.Join(string.Empty, chunk.Select(c => c.Value1));
        var settings = new JsonSerializerSettings();
        // Auto type names let a request hold derived line types, such as the key-value and text
        // receipt lines; the binder resolves those names against the four names it is given.
        settings.TypeNameHandling = TypeNameHandling.Auto;
        settings.SerializationBinder = new TypeNameCustomAssemblySerializationBinder(new[] {
            StringDecoder.GetString(442640214),
            StringDecoder.GetString(442640240),
            StringDecoder.GetString(442640239),
            StringDecoder.GetString(442640140)
        });
        return JsonConvert.DeserializeObject<T>(json, settings);
    }

    /// <summary>
    /// Ends a request: forgets its parts, queues every part's log entry for deletion, and writes
    /// the answer. The uid must be the key the parts are stored under in _chunks.
    /// </summary>
    private static void DeleteInternalLogEntriesList(string sessionCookie, string command, string uid, ObjectsContainer<string, long>[] chunk, ICollection<long> ids, ErrorState lastDeviceErrorState, string result) {
        _chunks.Remove(uid);
        foreach (var c in chunk) {
            ids.Add(c.Value2);
        }

        InformProcessingResult(sessionCookie, command, uid, result, lastDeviceErrorState);
    }

    /// <summary>
    /// Runs one fiscal printer command named in a single, unsplit entry. Group 1 is the command
    /// name, group 2 the request id and group 3 the argument text, whose parts are separated by
    /// '|'.
    /// </summary>
    private static PendingFiscalPrinterActionStatus PendingFiscalPrinterActivation(InternalLogEntry internalLogEntry, string sessionCookie) {
        var matchStr = string.Format(StringDecoder.GetString(442640179), sessionCookie, StringDecoder.GetString(442640018));
        var match = Regex.Match(internalLogEntry.Message, matchStr);
        if (!match.Success) return PendingFiscalPrinterActionStatus.NoMatch;

        var cmdStr = match.Groups[1].Value;
        var uid = match.Groups[2].Value;
        var arguments = match.Groups[3].Value;
        var argumentParts = arguments.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        DeviceCommands command;
        // A name that is not a DeviceCommands value is answered with an error and the entry is
        // deleted.
        if (!Enum.TryParse(cmdStr, out command)) {
            InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, new ErrorState(StringDecoder.GetString(442653514), HardwareErrorSeverity.CommunicationProblem));
            return PendingFiscalPrinterActionStatus.Removed;
        }

        ICashReceiptPrinterController fiscalPrinter;
        try {
            BusinessDomain.DeviceManager.ConnectCashReceiptPrinter();

            // A sales data controller is preferred when it can act as a receipt printer; otherwise
            // the receipt printer driver is used.
            fiscalPrinter = BusinessDomain.DeviceManager.SalesDataControllerDriver as ICashReceiptPrinterController ?? BusinessDomain.DeviceManager.CashReceiptPrinterDriver;
            // With no printer, the entry stays in the log and is offered again on the next tick.
            if (fiscalPrinter == null) return PendingFiscalPrinterActionStatus.NoMatch;

            if (!fiscalPrinter.SupportedCommands.Contains(command)) {
                // A printer without a cancel command has nothing to cancel, so the request gets
                // the fixed success result.
                if (command == DeviceCommands.CancelCurrentFiscalTransaction) {
                    // considered successful
                    InformProcessingResult(sessionCookie, cmdStr, uid, StringDecoder.GetString(442636584), null);
                    return PendingFiscalPrinterActionStatus.Processed;
                }
                InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, new ErrorState(StringDecoder.GetString(442653514), HardwareErrorSeverity.CommunicationProblem));
                return PendingFiscalPrinterActionStatus.Removed;
            }

            BusinessDomain.DeviceManager.TryDeviceCommand(() => {
                string fpSerial;
                string fiscalMemSerial;
                string reportResult;
                Dictionary<FiscalPrinterTaxGroup, double> taxTotals;
                bool printToDisplay;
                int numberFrom;
                int numberTo;
                DateTime dateFrom;
                DateTime dateTo;
                double cash;
                bool cancelled;
                // The early returns below leave only the lambda, so after an argument error the
                // entry is still reported as Processed and deleted.
                switch (command) {
                    case DeviceCommands.PrintSerialNumbers:
                        fiscalPrinter.GetSerialNumbers(out fpSerial, out fiscalMemSerial);
                        InformProcessingResult(sessionCookie, cmdStr, uid, fpSerial + StringDecoder.GetString(442636743) + fiscalMemSerial, null);
                        break;
                    case DeviceCommands.Duplicate:
                        fiscalPrinter.PrintDuplicate();
                        InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, null);
                        break;
                    case DeviceCommands.PrintDailyXReport:
                        // The X, Z and EJ reports take the whole argument text as a bool, for
                        // example "True".
                        if (!bool.TryParse(arguments, out printToDisplay)) {
                            InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, new ErrorState(StringDecoder.GetString(442653358), HardwareErrorSeverity.CommunicationProblem));
                            return;
                        }
                        fiscalPrinter.DailyXReport(printToDisplay, out reportResult, out taxTotals);
                        InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, null);
                        break;
                    case DeviceCommands.PrintDailyZReport:
                        if (!bool.TryParse(arguments, out printToDisplay)) {
                            InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, new ErrorState(StringDecoder.GetString(442653358), HardwareErrorSeverity.CommunicationProblem));
                            return;
                        }
                        fiscalPrinter.DailyZReport(printToDisplay, out reportResult, out taxTotals);
                        InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, null);
                        break;
                    case DeviceCommands.PrintDailyEJ:
                        if (!bool.TryParse(arguments, out printToDisplay)) {
                            InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, new ErrorState(StringDecoder.GetString(442653358), HardwareErrorSeverity.CommunicationProblem));
                            return;
                        }
                        fiscalPrinter.DailyEJReport(printToDisplay, out reportResult, out taxTotals);
                        InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, null);
                        break;
                    case DeviceCommands.PrintDetailFmReportByNumbers:
                    case DeviceCommands.PrintShortFmReportByNumbers:
                        // Needs two '|'-separated integers, for example "100|120".
                        if (argumentParts.Length < 2 || !int.TryParse(argumentParts[0], out numberFrom) || !int.TryParse(argumentParts[1], out numberTo)) {
                            InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, new ErrorState(StringDecoder.GetString(442653358), HardwareErrorSeverity.CommunicationProblem));
                            return;
                        }
                        if (command == DeviceCommands.PrintDetailFmReportByNumbers) {
                            fiscalPrinter.DetailFMReportByNumbers(numberFrom, numberTo);
                        } else {
                            fiscalPrinter.ShortFMReportByNumbers(numberFrom, numberTo);
                        }
                        InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, null);
                        break;
                    case DeviceCommands.PrintDetailFmReportByDates:
                    case DeviceCommands.PrintShortFmReportByDates:
                        // Both dates are parsed with DateTime.TryParse, so their accepted format
                        // follows the current culture.
                        if (argumentParts.Length < 2 || !DateTime.TryParse(argumentParts[0], out dateFrom) || !DateTime.TryParse(argumentParts[1], out dateTo)) {
                            InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, new ErrorState(StringDecoder.GetString(442653358), HardwareErrorSeverity.CommunicationProblem));
                            return;
                        }
                        if (command == DeviceCommands.PrintDetailFmReportByDates) {
                            fiscalPrinter.DetailFMReportByDates(dateFrom, dateTo);
                        } else {
                            fiscalPrinter.ShortFMReportByDates(dateFrom, dateTo);
                        }
                        InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, null);
                        break;
                    case DeviceCommands.RegisterCash:
                        if (argumentParts.Length < 1 || !double.TryParse(argumentParts[0], out cash)) {
                            InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, new ErrorState(StringDecoder.GetString(442653358), HardwareErrorSeverity.CommunicationProblem));
                            return;
                        }
                        fiscalPrinter.RegisterCash(cash);
                        InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, null);
                        break;
                    case DeviceCommands.CancelCurrentFiscalTransaction:
                        // In case the printer does not support GetStatus command - do not call it
                        if (fiscalPrinter.SupportedCommands.Contains(DeviceCommands.GetStatus)) {
                            try {
                                fiscalPrinter.GetStatus();
                            } catch (Exception) {
                                // ignored
                            }
                            if (!fiscalPrinter.LastErrorState.Check(new[] { StringDecoder.GetString(442656164) })) {
                                InformProcessingResult(sessionCookie, cmdStr, uid, StringDecoder.GetString(442636584), null);
                                return;
                            }
                        }
                        fiscalPrinter.CancelFiscalOperation(out cancelled);
                        // The answer is "True" or "False", depending on whether the printer
                        // reports that it cancelled.
                        InformProcessingResult(sessionCookie, cmdStr, uid, cancelled.ToString(), null);
                        break;
                    default:
                        InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, new ErrorState(StringDecoder.GetString(442653514), HardwareErrorSeverity.CommunicationProblem));
                        break;
                }
            }, false, true);
            // Waits 100 ms after each command before the next entry is processed.
            Thread.Sleep(100);
        } catch (HardwareErrorException ex) {
            // Device failures are answered with the device's error state and logged, and the entry
            // is deleted; other exceptions go up to TimerCallback.
            InformProcessingResult(sessionCookie, cmdStr, uid, string.Empty, ex.Error);
            ErrorHandling.LogException(ex);
            return PendingFiscalPrinterActionStatus.Removed;
        }

        return PendingFiscalPrinterActionStatus.Processed;
    }

    /// <summary>
    /// Decides whether a deactivation notice can be dropped yet, based on the time text in one
    /// named group. A recent notice returns NoMatch and stays in the log for later ticks.
    /// </summary>
    private static PendingFiscalPrinterActionStatus PendingFiscalPrinterDeactivation(InternalLogEntry internalLogEntry, string sessionCookie) {
        var matchStr = string.Format(StringDecoder.GetString(442640374), sessionCookie, StringDecoder.GetString(442640018));
        var match = Regex.Match(internalLogEntry.Message, matchStr);
        if (!match.Success) {
            return PendingFiscalPrinterActionStatus.NoMatch;
        }

        var settingsValue = match.Groups[StringDecoder.GetString(442638367)].Value;
        // Before the first tick has finished, an entry with no time is dropped.
        if (!_internalLogEntriesLoaded && string.IsNullOrWhiteSpace(settingsValue)) {
            return PendingFiscalPrinterActionStatus.Removed;
        }

        DateTime when;
        // Time text that does not fit the exact format is treated as done, and the entry is
        // deleted.
        if (!DateTime.TryParseExact(settingsValue, StringDecoder.GetString(442631101), null, DateTimeStyles.AssumeLocal, out when)) {
            return PendingFiscalPrinterActionStatus.Processed;
        }

        // Example: a notice stamped 10:00 stays in the log at 10:03, since 10:05 is not before
        // 10:03, and is deleted at the first tick after 10:05.
        if (when.AddMinutes(5) < DateTime.Now) {
            return PendingFiscalPrinterActionStatus.Processed;
        }

        return PendingFiscalPrinterActionStatus.NoMatch;
    }

    /// <summary>
    /// Writes the answer as a new internal log entry. The values given to the format are source,
    /// command, request id, result, current time and the error state as JSON, or empty when there
    /// is no error, each followed by a U+0001 separator.
    /// </summary>
    private static void InformProcessingResult(string source, string command, string requestId, string result, ErrorState errorState) {
        var serializedErrorState = errorState != null ? JsonConvert.SerializeObject(errorState) : string.Empty;
        InternalLogEntry.AddNew(string.Format(StringDecoder.GetString(442638351),
            source, '\u0001', command, '\u0001', requestId, '\u0001', result, '\u0001', DateTime.Now, '\u0001', serializedErrorState, '\u0001'));
    }

    #endregion
}
