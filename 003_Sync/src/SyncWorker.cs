using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Sync.Common;

/// <summary>
/// The group-sync engine SyncManager runs: on its own thread it sends the local replica's
/// changes (the whole database on the first run) to the cloud service through the Manage
/// service's ExchangeMessage, in batches, and saves what the other replicas of the group sent
/// since the last answer, then waits for the next change or a minute (five seconds while local
/// changes are marked and not flushed yet). The service answers each
/// exchange with its newest tick and the entities after the tick asked for; an "error" in its
/// answer stops the round ("Rejected" ends the session: the replica is no longer in the group).
/// </summary>
internal sealed class SyncWorker
{
	private const int BatchSize = 500;
	private const string RejectedError = "Rejected";
	private static readonly TimeSpan roundInterval = TimeSpan.FromMinutes (1);
	private static readonly TimeSpan pendingChangesInterval = TimeSpan.FromSeconds (5);
	private static ActionBase activeContext;

	private readonly IClientManagingAdapter adapter;
	private readonly AutoResetEvent sessionEnded;
	private readonly AutoResetEvent wake = new AutoResetEvent (false);
	private Thread thread;
	private volatile bool stopping;
	private volatile bool running;
	private volatile bool applying;
	private volatile bool pendingOperations;
	private volatile bool syncRequested;
	private bool replicaInitialized;
	private long serverTick;
	private Guid? replicaId;
	private DateTime? lastSyncTime;
	private SyncState state = SyncState.None;
	private object statePayload;
	private EventHandler stateChanged;
	private EventHandler<ExceptionEventArgs> exceptionOccurred;
	private EventHandler heartbeat;

	public SyncWorker (IClientManagingAdapter adapter, AutoResetEvent sessionEnded)
	{
		this.adapter = adapter;
		this.sessionEnded = sessionEnded;
	}

	/// <summary>What runs when the service rejects this replica (LogoutRequest closes the pages and asks for a login).</summary>
	public static ActionBase GetActiveContext ()
	{
		return activeContext;
	}

	public static void SetActiveContext (ActionBase context)
	{
		activeContext = context;
	}

	public void AddStateChanged (EventHandler handler)
	{
		stateChanged += handler;
	}

	public void AddExceptionOccurred (EventHandler<ExceptionEventArgs> handler)
	{
		exceptionOccurred += handler;
	}

	/// <summary>Raised after each round that ended with both sides up to date.</summary>
	public void AddHeartbeat (EventHandler handler)
	{
		heartbeat += handler;
	}

	public SyncState GetState ()
	{
		return state;
	}

	public object GetStatePayload ()
	{
		return statePayload;
	}

	/// <summary>Whether a round is running.</summary>
	public bool IsPrimaryFlagActive ()
	{
		return running;
	}

	/// <summary>Whether the adapter processes pending operations (ResumePendingOperations was called).</summary>
	public bool IsSecondaryFlagActive ()
	{
		return pendingOperations;
	}

	/// <summary>Whether the replica got its first full exchange.</summary>
	public bool IsReplicaInitialized ()
	{
		return replicaInitialized;
	}

	/// <summary>Whether the worker itself is writing what it received (such writes are no local changes).</summary>
	public bool IsInitialized ()
	{
		return applying;
	}

	public Guid? GetRemoteReplicaId ()
	{
		return replicaId;
	}

	public DateTime? GetLastSyncTime2 ()
	{
		return lastSyncTime;
	}

	public void ResumePendingOperations ()
	{
		if (pendingOperations)
			return;

		adapter.EnablePendingOperationsProcessing ();
		pendingOperations = true;
	}

	/// <summary>Marks local changes to send; with now set, the next round starts at once.</summary>
	public void SetSyncRequested (bool now)
	{
		syncRequested = true;
		if (now)
			wake.Set ();
	}

	public void Start ()
	{
		replicaId = adapter.GetReplicaId (true);
		replicaInitialized = adapter.GetReplicaInitialized ();
		lastSyncTime = adapter.GetLastSyncTime ();
		stopping = false;
		SetState (SyncState.Starting);
		thread = new Thread (Run) { Name = "Cloud sync worker", IsBackground = true };
		thread.Start ();
	}

	public void Stop ()
	{
		stopping = true;
		wake.Set ();
		if (thread != null && thread != Thread.CurrentThread)
			thread.Join ();

		thread = null;
		if (pendingOperations) {
			adapter.DisablePendingOperationsProcessing ();
			pendingOperations = false;
		}
	}

	private void Run ()
	{
		while (!stopping) {
			try {
				if (!RunRound ()) {
					// the service no longer knows this replica: the session ends here
					activeContext?.Run ();
					sessionEnded.Set ();
					return;
				}
			} catch (Exception ex) {
				SetState (SyncState.Error, ex.Message);
				exceptionOccurred?.Invoke (this, new ExceptionEventArgs (ex));
			} finally {
				running = false;
				applying = false;
			}

			// changes marked and not yet flushed are sent after a short wait
			wake.WaitOne (syncRequested ? pendingChangesInterval : roundInterval);
		}
	}

	/// <summary>One round: send every local change, save every remote one. False when the replica was rejected.</summary>
	private bool RunRound ()
	{
		running = true;
		syncRequested = false;
		SetState (replicaInitialized ? SyncState.Started : SyncState.Initialized);

		long firstTick = adapter.GetLastSyncTickCount () + 1;
		long lastTick = adapter.GetCurrentTickCount ();
		bool sent = false;
		if (replicaInitialized) {
			long next = firstTick;
			while (next <= lastTick && !stopping) {
				ChangeSet batch = adapter.GetChangeSet (next, BatchSize);
				if (batch.Count == 0)
					break;

				SetState (SyncState.UploadChanges, Math.Min (100.0, 100.0 * (next - firstTick) / Math.Max (1, lastTick - firstTick + 1)));
				if (!Exchange (adapter.GetEntities (batch).Entities))
					return false;

				sent = true;
				next += BatchSize;
			}
		} else {
			var cursor = new EnumerationCursor { InitialTickCount = lastTick };
			double progress = 0;
			while (!cursor.Finished && !stopping) {
				EntitySet all = adapter.GetAllEntities (cursor, BatchSize, progress);
				progress = Math.Min (99.0, progress + 1);
				SetState (SyncState.UploadUpdating, progress);
				if (!Exchange (all.Entities))
					return false;

				sent = true;
				if (all.Cursor != null)
					cursor = all.Cursor;
				else
					break;
			}
		}

		if (!sent && !Exchange (new List<EntityItem> ()))
			return false;

		if (stopping)
			return true;

		SetState (SyncState.Saving_SynchronizationStatus);
		adapter.SetLastSyncTickCount (lastTick);
		if (lastTick >= firstTick)
			adapter.CleanupChanges (lastTick + 1, lastTick + 1);

		if (!replicaInitialized) {
			adapter.SetReplicaInitialized (true);
			replicaInitialized = true;
		}

		lastSyncTime = DateTime.Now;
		adapter.SetLastSyncTime (lastSyncTime.Value);
		SetState (SyncState.Finished);
		heartbeat?.Invoke (this, EventArgs.Empty);
		return true;
	}

	/// <summary>Sends the entities, saves the ones the service answers with. False when the replica was rejected.</summary>
	private bool Exchange (List<EntityItem> entities)
	{
		foreach (EntityItem entity in entities)
			entity.FixValuesBeforeSerialization ();

		var parameters = new Dictionary<string, string> {
			{ "replica", replicaId?.ToString () ?? string.Empty },
			{ "since", serverTick.ToString (CultureInfo.InvariantCulture) },
			{ "entities", JsonConvert.SerializeObject (entities) }
		};

		var response = new ServiceResponse ();
		response.Execute (response.CreateClient ().ExchangeMessage, parameters, false);
		if (response.HasFailed ())
			throw new ApplicationException (response.IsTimedOut () ? "E-NC-TIMEOUT" : "E-NC-RESOLVE", response.GetLastError ());

		Dictionary<string, string> answer = response.GetHeaders ();
		if (answer.TryGetValue ("error", out string error)) {
			if (error == RejectedError) {
				SetState (SyncState.Rejected, error);
				return false;
			}

			throw new ApplicationException (error);
		}

		var received = JsonConvert.DeserializeObject<List<EntityItem>> (answer.TryGetValue ("entities", out string json) ? json : "[]");
		if (received.Count > 0) {
			SetState (SyncState.Downloading, "Saving");
			foreach (EntityItem entity in received)
				entity.FixValuesAfterDeserialization ();

			applying = true;
			try {
				adapter.SaveEntities (received, false, true, 100, false);
			} finally {
				applying = false;
			}

			SetState (SyncState.Merging, "Sorting");
		}

		if (answer.TryGetValue ("tick", out string tick))
			serverTick = long.Parse (tick, CultureInfo.InvariantCulture);

		return true;
	}

	private void SetState (SyncState newState, object payload = null)
	{
		state = newState;
		statePayload = payload;
		stateChanged?.Invoke (this, EventArgs.Empty);
	}
}
