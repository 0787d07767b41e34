/*
 * Static controller for a background sync thread. StartSync launches RunWorker, which waits for a
 * database connection, provisions the sync adapter, builds a SyncWorker and then blocks on an
 * AutoResetEvent until StopSync sets it. State changes, worker exceptions and worker heartbeats
 * are passed on through three handler lists. Write commands on the data provider are debounced and
 * then flagged to the worker as a sync request. Server time is estimated from a response header
 * and cached as an offset from local time.
 */
using System;
using System.Globalization;
using System.Threading;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Sync.Common;

internal static class SyncManager
{
    private static Thread syncWorker;
    /// <summary>
    /// StopSync sets this event to end RunWorker's wait. StartSync resets it so that a signal left
    /// over from an earlier stop does not end the new run at once.
    /// </summary>
    private static readonly AutoResetEvent autoResetEvent = new AutoResetEvent(initialState: false);
    private static bool cancelled;
    /// <summary>
    /// At startup the state is Cancelled, cancelled is false and syncWorker is null, which lets the
    /// first StartSync proceed.
    /// </summary>
    private static SyncState state = SyncState.Cancelled;
    private static object stateParameter;
    private static DataProvider dataProvider;
    private static SyncWorker worker;

    private static readonly DebounceHelper cloudDebounce = new DebounceHelper(FlushPendingChanges, 500.0);

    private static Guid? localReplicaId;
    private static TimeSpan? lastServerTimeDiff;
    private static DateTime? lastServerTimeDiffExpiresAt;
    private static EventHandler stateChanged;
    private static EventHandler<ExceptionEventArgs> licenseSyncWorkerException;
    private static EventHandler realtime_cloud_backup;
    /// <summary>
    /// Records a PauseSync request made before any worker exists; RunWorker applies it to the new
    /// worker before starting it.
    /// </summary>
    private static bool pendingResume;

    /// <summary>
    /// The combined delegate is stored only if the field still holds the value it was built from;
    /// otherwise the loop retries with the newer value, so concurrent adds and removes are not
    /// lost. The other five add and remove methods follow the same pattern.
    /// </summary>
    public static void AddStateChangedHandler(EventHandler handler)
    {
        EventHandler eventHandler;
        EventHandler eventHandler2 = stateChanged;
        do
        {
            eventHandler = eventHandler2;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler, handler);
            eventHandler2 = System.Threading.Interlocked.CompareExchange(ref stateChanged, value, eventHandler);
        }
        while (eventHandler2 != eventHandler);
    }

    public static void RemoveStateChangedHandler(EventHandler handler)
    {
        EventHandler eventHandler;
        EventHandler eventHandler2 = stateChanged;
        do
        {
            eventHandler = eventHandler2;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler, handler);
            eventHandler2 = System.Threading.Interlocked.CompareExchange(ref stateChanged, value, eventHandler);
        }
        while (eventHandler2 != eventHandler);
    }

    public static void AddSyncFailedHandler(EventHandler<ExceptionEventArgs> handler)
    {
        EventHandler<ExceptionEventArgs> eventHandler;
        EventHandler<ExceptionEventArgs> eventHandler2 = licenseSyncWorkerException;
        do
        {
            eventHandler = eventHandler2;
            EventHandler<ExceptionEventArgs> value = (EventHandler<ExceptionEventArgs>)Delegate.Combine(eventHandler, handler);
            eventHandler2 = System.Threading.Interlocked.CompareExchange(ref licenseSyncWorkerException, value, eventHandler);
        }
        while (eventHandler2 != eventHandler);
    }

    public static void RemoveSyncFailedHandler(EventHandler<ExceptionEventArgs> handler)
    {
        EventHandler<ExceptionEventArgs> eventHandler;
        EventHandler<ExceptionEventArgs> eventHandler2 = licenseSyncWorkerException;
        do
        {
            eventHandler = eventHandler2;
            EventHandler<ExceptionEventArgs> value = (EventHandler<ExceptionEventArgs>)Delegate.Remove(eventHandler, handler);
            eventHandler2 = System.Threading.Interlocked.CompareExchange(ref licenseSyncWorkerException, value, eventHandler);
        }
        while (eventHandler2 != eventHandler);
    }

    public static void AddSyncCompletedHandler(EventHandler handler)
    {
        EventHandler eventHandler;
        EventHandler eventHandler2 = realtime_cloud_backup;
        do
        {
            eventHandler = eventHandler2;
            EventHandler value = (EventHandler)Delegate.Combine(eventHandler, handler);
            eventHandler2 = System.Threading.Interlocked.CompareExchange(ref realtime_cloud_backup, value, eventHandler);
        }
        while (eventHandler2 != eventHandler);
    }

    public static void RemoveSyncCompletedHandler(EventHandler handler)
    {
        EventHandler eventHandler;
        EventHandler eventHandler2 = realtime_cloud_backup;
        do
        {
            eventHandler = eventHandler2;
            EventHandler value = (EventHandler)Delegate.Remove(eventHandler, handler);
            eventHandler2 = System.Threading.Interlocked.CompareExchange(ref realtime_cloud_backup, value, eventHandler);
        }
        while (eventHandler2 != eventHandler);
    }

    public static SyncState GetState()
    {
        return state;
    }

    public static object GetStateDetail()
    {
        return stateParameter;
    }

    public static Guid? GetReplicaId2()
    {
        return localReplicaId;
    }

    public static bool IsRunning()
    {
        return worker != null && worker.IsPrimaryFlagActive();
    }

    public static bool IsPaused()
    {
        return worker != null && worker.IsSecondaryFlagActive();
    }

    public static Guid GetCurrentReplicaId()
    {
        // Returns Guid.Empty when no worker has been created yet.
        return worker?.GetRemoteReplicaId() ?? Guid.Empty;
    }

    public static double GetDebounceWait()
    {
        return cloudDebounce.Wait;
    }

    public static void SetDebounceWait(double seconds)
    {
        cloudDebounce.Wait = seconds;
    }

    /// <summary>
    /// The cached offset is reused while its fetch time plus four hours is not yet past; fetched at
    /// 10:00, it is reused until 14:00. After that, a new service exchange is made and a response
    /// header is read.
    /// </summary>
    private static TimeSpan GetCachedServerDateTimeDiff()
    {
        if (lastServerTimeDiff.HasValue && lastServerTimeDiffExpiresAt.HasValue)
        {
            var diff = lastServerTimeDiffExpiresAt.Value;
            diff = diff.AddHours(4);
            if (diff >= DateTime.Now)
            {
                return lastServerTimeDiff.Value;
            }
        }

        ServiceResponse serviceCall = new ServiceResponse();
        serviceCall.Execute(new Func<byte[], byte[], byte[], byte[]>(serviceCall.CreateClient().ExchangeMessage), null, false);
        string serverTime = null;
        if (!serviceCall.HasFailed())
        {
            serviceCall.GetHeaders().TryGetValue(StringResources.GetString(-1678059193), out serverTime);
        }

        // A failed call, a missing header or a value that will not parse gives a zero offset. That
        // zero is not cached, so the next call asks the service again. AssumeUniversal reads a
        // value without a time zone as UTC and returns it in local time, so subtracting
        // DateTime.Now gives the offset; a server 5 seconds ahead gives +5 s.
        if (serverTime == null || !DateTime.TryParse(serverTime, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTime parsed))
        {
            return TimeSpan.Zero;
        }

        lastServerTimeDiff = parsed - DateTime.Now;
        lastServerTimeDiffExpiresAt = DateTime.Now;
        return lastServerTimeDiff.Value;
    }

    public static DateTime GetServerTime()
    {
        return DateTime.Now + GetCachedServerDateTimeDiff();
    }

    public static void StartSync()
    {
        // If a thread is running and has not been cancelled, this call does nothing. Otherwise the
        // old thread is joined before a new one starts.
        if (!cancelled && syncWorker != null)
        {
            return;
        }

        syncWorker?.Join();
        cancelled = false;
        autoResetEvent.Reset();
        SetState(SyncState.Connecting);
        syncWorker = new Thread(RunWorker)
        {
            Name = StringResources.GetString(-1678088653)
        };
        syncWorker.Start();
    }

    public static void PauseSync()
    {
        // With a worker present, the request is applied right away; without one, the flag waits
        // for RunWorker to apply it.
        pendingResume = true;
        if (worker == null)
        {
            return;
        }

        worker.ResumePendingOperations();
        pendingResume = false;
    }

    public static void StopSync()
    {
        if (cancelled)
        {
            return;
        }

        // Setting cancelled before signalling the event ends RunWorker in either place it can be
        // waiting: blocked in WaitOne, or polling for a database connection, since that loop also
        // checks the flag. Join then waits for the thread to exit.
        cancelled = true;
        autoResetEvent.Set();
        var dp = dataProvider;
        if (dp != null)
        {
            dp.CommandExecuted -= OnCommandExecuted;
        }

        syncWorker?.Join();
    }

    /// <summary>
    /// Waits while the state is connecting (for up to 5 seconds max). Returns the current state.
    /// </summary>
    public static SyncState WaitForState()
    {
        // Polls every 50 ms, so the returned state can lag a real change by up to that interval.
        var until = DateTime.Now.AddSeconds(5.0);
        while (state == SyncState.Connecting && until > DateTime.Now)
        {
            Thread.Sleep(50);
        }

        return state;
    }

    public static bool IsAgentWorking()
    {
        var current = worker;
        return current != null && current.IsReplicaInitialized();
    }

    private static void RunWorker()
    {
        while (true)
        {
            // Polls once a second until the database is connected, unless a stop is requested in
            // the meantime.
            if (!BusinessDomain.IsDatabaseConnected && !cancelled)
            {
                Thread.Sleep(1000);
                continue;
            }

            dataProvider = BusinessDomain.DataAccessProvider;
            if (cancelled || dataProvider == null)
            {
                // cloud sync was not requested, might not happen often
                SetState(SyncState.Cancelled);
                cancelled = true;
                return;
            }
            try
            {
                // Removing the handler before adding it keeps a single subscription when the loop
                // retries after an exception.
                dataProvider.CommandExecuted -= OnCommandExecuted;
                dataProvider.CommandExecuted += OnCommandExecuted;

                IClientManagingAdapter syncAdapter = ClientSessionHelper.GetClientAdapter(dataProvider);

                // check configuration in the database
                if (syncAdapter == null || !syncAdapter.CheckProvisioned(false, () => SetState(SyncState.Provisioning), null))
                {
                    SetState(SyncState.ProvisionError);
                    cancelled = true;
                    return;
                }

                // store local cloud replica id
                localReplicaId = syncAdapter.GetReplicaId(true);
                if (localReplicaId == null)
                {
                    SetState(SyncState.DatabaseError);
                    cancelled = true;
                    return;
                }

                // create worker
                worker = new SyncWorker(syncAdapter, autoResetEvent);
                // The worker's events are forwarded: its state and payload go through SetState,
                // its exceptions go to the sync-failed handlers, and its heartbeat goes to
                // realtime_cloud_backup.
                worker.AddStateChanged((sender, args) => SetState(worker.GetState(), worker.GetStatePayload()));
                worker.AddExceptionOccurred((sender, args) => licenseSyncWorkerException?.Invoke(sender, args));
                worker.AddHeartbeat((sender, args) => realtime_cloud_backup?.Invoke(sender, args));

                if (pendingResume)
                {
                    worker.ResumePendingOperations();
                    pendingResume = false;
                }

                worker.Start();

                // wait for termination
                autoResetEvent.WaitOne();

                worker.Stop();
                cancelled = true;
                localReplicaId = null;
            }
            catch (DbConnectionLostException e)
            {
                SetState(SyncState.ConnectionLost);
                ErrorHandling.LogException(e);
                Thread.Sleep(1000);
                continue;
            }
            catch (TriggerCommandDeniedException e)
            {
                SetState(SyncState.TriggerDenied);
                ErrorHandling.LogException(e);
            }
            catch (DropCommandDeniedException e)
            {
                SetState(SyncState.DropTriggerDenied);
                ErrorHandling.LogException(e);
            }
            catch (Exception e)
            {
                ErrorHandling.LogException(e);
                Thread.Sleep(1000);
                continue;
            }

            return;
        }
    }

    /// <summary>
    /// The sender is the current worker, which is null for states set before a worker exists, such
    /// as Connecting.
    /// </summary>
    private static void SetState(SyncState s, object parameter = null)
    {
        state = s;
        stateParameter = parameter;
        stateChanged?.Invoke(worker, EventArgs.Empty);
    }

    private static void OnCommandExecuted(object sender, DataCommandEventArgs e)
    {
        // Read-only commands, commands run inside a transaction and commands run while the worker
        // reports IsInitialized are ignored. For any other command the pending sync request is
        // cleared and the debounce is signalled; the debounce was constructed with
        // FlushPendingChanges, which sets the request.
        var win = worker;
        if (e.IsReadOnly ||
            TransactionContext.GetCurrent(BusinessDomain.DataAccessProvider) != null ||
            (win != null && win.IsInitialized()))
        {
            return;
        }

        win?.SetSyncRequested(false);
        cloudDebounce.Signal();
    }

    public static void FlushPendingChanges()
    {
        worker?.SetSyncRequested(true);
    }

    /// <summary>
    /// Returns null when no worker exists.
    /// </summary>
    public static DateTime? GetLastSyncTime()
    {
        return worker?.GetLastSyncTime2();
    }
}
