/*
 * Sends committed sales from this workstation to an external system in the background, using one
 * static worker thread and connector that are shared across events. Subscribe hooks domain events:
 * workstation initialisation builds the connector and starts the worker, while a database change
 * or deinitialisation stops the worker and drops the connector. Each committed sale gets a pending
 * mark holding the workstation id, and the notify event wakes the worker early. Each round, the
 * worker reloads changed settings, sends every pending sale that lacks a sent mark, then waits 30
 * seconds, or longer after errors.
 */
using System;
using System.Linq;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.Navision;
using CacheRefreshChecker = Warehouse.Business.Entities.CacheRefreshChecker;

internal static class NavisionSyncService
{
    private static NavisionConnector? connector;
    private static NavisionConnectorSettings? settings;

    /// <summary>
    /// Its CheckCollectionChanged reports when cached settings changed, so the worker rereads local
    /// config only then.
    /// </summary>
    private static readonly CacheRefreshChecker sync = new(nameof(NavisionConnectorSettings), false);
    private static readonly object lockAdding = new();
    private static Thread? thread;
    private static bool isStopped;
    /// <summary>
    /// Auto-reset, so one Set releases one wait; sale commits and StopWorker use it to cut short
    /// any of the worker's waits.
    /// </summary>
    private static readonly AutoResetEvent notify = new(false);
    /// <summary>
    /// Counts failed rounds in a row to grow the transient back-off; any successful send resets it
    /// to zero.
    /// </summary>
    private static int failureCount;

    /// <summary>
    /// Must run before the workstation initialises, or the first OnWorkstationInitialized is missed
    /// and no worker starts.
    /// </summary>
    public static void Subscribe()
    {
        BusinessDomain.WorkstationInitialized += OnWorkstationInitialized;
        BusinessDomain.ChangingDatabase += OnChangingDatabase;
        BusinessDomain.Deinitialized += OnDeinitialized;
        Sale<SaleDetail>.Committed += OnSaleCommitted;
    }

    private static void OnWorkstationInitialized(object? sender, EventArgs e)
    {
        // Load settings and start worker only if Navision is configured
        settings = NavisionConnectorSettings.GetFromLocalConfig();
        // The connector counts as configured only when endpoint, user name and password are all
        // non-blank; Domain may be empty.
        if (settings != null &&
            !string.IsNullOrWhiteSpace(settings.EndpointUrl) &&
            !string.IsNullOrWhiteSpace(settings.Username) &&
            !string.IsNullOrWhiteSpace(settings.Password))
        {
            connector = settings.CreateConnector();
            StartWorker();
        }
    }

    private static void OnChangingDatabase(object? sender, EventArgs e)
    {
        // The worker is stopped before the connector is disposed, so a send in progress does not
        // use a disposed connector.
        StopWorker();
        connector?.Dispose();
        connector = null;
        settings = null;
    }

    private static void OnDeinitialized(object? sender, EventArgs e)
    {
        StopWorker();
        connector?.Dispose();
        connector = null;
        settings = null;
    }

    private static void OnSaleCommitted(object? sender, Sale<SaleDetail> e)
    {
        // If Navision is not configured, do not create a OperationProperty record.
        if (connector == null || BusinessDomain.CurrentWorkstation == null)
        {
            return;
        }

        // The mark stores the workstation id and is saved, because the worker finds pending sales
        // by querying stored properties for that exact id.
        e.SetPropertyValue(OperationProperty.SectionNameSync, BusinessDomain.CurrentWorkstation.Id, save: true);
        // Pick up the new record immediately instead of waiting up to 30s for the poll timeout
        notify.Set();
    }

    private static void StartWorker()
    {
        // A non-null thread means a worker already runs, so a second call starts nothing.
        if (thread == null)
        {
            isStopped = false;
            thread = new Thread(Worker)
            {
                Name = "Sync: Navision Worker",
                IsBackground = true
            };
            thread.Start();
        }
    }

    private static void StopWorker()
    {
        // The flag is set before waking the worker, so on waking it sees the flag and leaves the
        // loop instead of waiting up to 30 minutes.
        isStopped = true;
        notify.Set();
        if (thread != null)
        {
            // Waits at most 5 seconds for the loop to finish its current step.
            if (!thread.Join(5000))
            {
                thread.Abort();
            }
            thread = null;
        }
    }

    /// <summary>
    /// Both null counts as equal; otherwise every connection field must match, so an unchanged
    /// refresh keeps the existing connector.
    /// </summary>
    private static bool SettingsEqual(NavisionConnectorSettings? a, NavisionConnectorSettings? b)
    {
        if (a == null && b == null) return true;
        if (a == null || b == null) return false;
        return a.EndpointUrl == b.EndpointUrl &&
               a.Username == b.Username &&
               a.Password == b.Password &&
               a.Domain == b.Domain &&
               a.SendLocationCode == b.SendLocationCode &&
               a.SendTimsInformation == b.SendTimsInformation;
    }

    private static void Worker()
    {
        while (!isStopped)
        {
            try
            {
                // No workstation yet: wait 30 seconds or until woken, then check again.
                if (BusinessDomain.CurrentWorkstation == null)
                {
                    notify.WaitOne(30000);
                    continue;
                }

                // Detect changes in cached settings
                if (sync.CheckCollectionChanged())
                {
                    var newSettings = NavisionConnectorSettings.GetFromLocalConfig();
                    // The old connector is disposed only when the values differ; if the new
                    // settings are incomplete, sending pauses until they are complete.
                    if (!SettingsEqual(settings, newSettings))
                    {
                        connector?.Dispose();
                        settings = newSettings;
                        if (newSettings != null &&
                            !string.IsNullOrWhiteSpace(newSettings.EndpointUrl) &&
                            !string.IsNullOrWhiteSpace(newSettings.Username) &&
                            !string.IsNullOrWhiteSpace(newSettings.Password))
                        {
                            connector = newSettings.CreateConnector();
                        }
                        else
                        {
                            connector = null; // Navision not configured anymore
                        }
                    }
                }

                if (connector == null)
                {
                    notify.WaitOne(30000);
                    continue;
                }

                bool hasTransientErrors = false;
                bool hasPermanentErrors = false;

                // Only pending marks for this workstation are read, ordered by operation number so
                // sales go out in commit order.
                // (a sale sent carries the sent mark beside its pending one)
                var syncAdds = OperationProperty.GetAll(
                    OperationType.Sale,
                    key: OperationProperty.SectionNameSync,
                    stringValueExact: OperationProperty.ToStringValue(BusinessDomain.CurrentWorkstation.Id),
                    status: OperationProperty.StatusType.Active)
                    .Where(p => OperationProperty.GetAll(OperationType.Sale, p.OperationNumber, key: OperationProperty.SectionNameNav).Count == 0)
                    .OrderBy(p => p.OperationNumber)
                    .ToList();
                // Pending marks that already have a sent mark on the same sale are dropped, and
                // one extra query runs per mark; for marks on sales 7, 3 and 5, sends go 3, 5, 7.
                foreach (var syncAdd in syncAdds)
                {
                    // The mark stays active, so it is read again every round.
                    if (!syncAdd.OperationNumber.HasValue || syncAdd.OperationNumber.Value <= 0)
                    {
                        continue;
                    }

                    var sale = Sale.GetById(syncAdd.OperationNumber.Value);

                    // When the sale cannot be loaded, the mark is deleted and relabelled so it is
                    // never retried.
                    if (sale == null)
                    {
                        syncAdd.Status = OperationProperty.StatusType.Deleted;
                        syncAdd.StringValue = "ACCESS DENIED";
                        syncAdd.CommitChanges();
                        continue;
                    }

                    if (sale.Id <= 0)
                    {
                        continue;
                    }

                    // Unsigned sales are skipped while the controller is enabled; their marks stay
                    // active and are retried once signed.
                    if (BusinessDomain.AppConfiguration.SalesDataControllerEnabled && sale.Signature == null)
                    {
                        continue;
                    }

                    try
                    {
                        var res = connector.SendSale(sale);
                        if (res == NavisionSendResult.Success)
                        {
                            // The sent mark makes the filter above exclude this sale from later
                            // rounds.
                            sale.SetPropertyValue(OperationProperty.SectionNameNav, true, save: true);
                            failureCount = 0;
                        }
                        else if (res == NavisionSendResult.AuthError)
                        {
                            // The rest of the batch waits for the next round after the 30-minute
                            // back-off.
                            hasPermanentErrors = true;
                            break;
                        }
                        else
                        {
                            // Any other result just flags the round; the next sale is still tried.
                            hasTransientErrors = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.LogException();
                        hasTransientErrors = true;
                    }
                }

                // Disabling the service ends the loop after the current batch; clearing thread
                // lets StartWorker create a new one later.
                if (!ServiceHelper.CheckServiceEnabled(ServiceType.NavisionConnector))
                {
                    isStopped = true;
                    thread = null;
                    break;
                }

                if (hasPermanentErrors)
                {
                    // Back off for 30 min on permanently broken records
                    failureCount++;
                    ErrorHandling.LogApplicationLogAndError("Navision: permanent record error(s) — backing off 30 min", ErrorSeverity.Medium);
                    notify.WaitOne(1800000);
                }
                else if (hasTransientErrors)
                {
                    failureCount++;
                    // failureCount 1 gives 300000·2⁰ = 5 min, 2 gives 10 min, 3 gives 20 min; at 4
                    // or more the shift stays at 3 (40 min) and is capped at 1800000 = 30 min.
                    int delay = Math.Min(300000 * (1 << Math.Min(failureCount - 1, 3)), 1800000); // 5→10→20→30 min
                    notify.WaitOne(delay);
                }
                else
                {
                    notify.WaitOne(30000);
                }
            }
            catch (Exception ex)
            {
                // Errors outside a single send, such as a failed query, land here; failureCount is
                // left as it is.
                ex.LogException();
                notify.WaitOne(300000); // 5 min back-off on unexpected error
            }
        }
    }
}
