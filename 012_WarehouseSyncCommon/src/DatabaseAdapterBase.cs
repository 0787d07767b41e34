/*
 * Keeps this replica's stock and store data in line with replicated changes, and turns queued
 * requests from the internal log into real edits here. Row callbacks (AfterStoreUpdate,
 * AfterOperationInsertOrUpdate, BeforeOperationDelete, AfterInternalLogInsert) either apply
 * transfer effects at once or add entries to in-memory pending collections.
 * CheckForPendingOperations rebuilds those collections from scratch out of the database, and
 * CommitPendingOperations drains them in a fixed order. All of this is limited to locations
 * managed by this replica, or with no manager, using a location map cached for 60 seconds. Access
 * to the pending collections is serialized on `_locker`.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.EventLog;
using Warehouse.Business.Operations;
using Warehouse.Data;


namespace Warehouse.Sync.Common
{
	/// <summary>
	/// Subclasses supply the replica identity, the location-to-replica map, the lots setting and
	/// change tracking. The derived class decides when the protected hooks and the scan/commit pair
	/// are called.
	/// </summary>
	public abstract class DatabaseAdapterBase
	{
		/// <summary>
		/// Filter passed to InternalLogEntry.GetAll when the log is rescanned for queued request
		/// entries.
		/// </summary>
		private const string PendingLogEntriesFilter = "PendingOperations";

		/// <summary>
		/// Guards every pending collection. Monitor locks are reentrant, so the nested `lock`
		/// blocks in the entry parsers do not deadlock when a caller already holds it.
		/// </summary>
		private readonly object _locker = new object();
		/// <summary>
		/// Keyed by "type|user|location", so the same pending creation reported more than once
		/// takes one slot. The value holds type, user id and location id.
		/// </summary>
		private readonly Dictionary<string, ObjectsContainer<OperationType, long, long>> _pendingOperations = new Dictionary<string, ObjectsContainer<OperationType, long, long>>();
		/// <summary>
		/// Keyed by "type|user". The value holds type, user id, log entry id, then the fourth and
		/// fifth fields of the log entry (0 when they are absent).
		/// </summary>
		private readonly Dictionary<string, ObjectsContainer<OperationType, long, long, long, long>> _pendingAnnullations = new Dictionary<string, ObjectsContainer<OperationType, long, long, long, long>>();
		/// <summary>
		/// One request per location, and a later one replaces an earlier one. The value holds
		/// location, target replica Guid and log entry id.
		/// </summary>
		private readonly Dictionary<long, ObjectsContainer<long, Guid, long>> _pendingManagementChanges = new Dictionary<long, ObjectsContainer<long, Guid, long>>();
		/// <summary>
		/// Keyed by "type|operation|location|chunk count". The array holds one (text, log id) slot
		/// per chunk, and a request is complete only when no slot is null.
		/// </summary>
		private readonly Dictionary<string, ObjectsContainer<OperationType, long, ObjectsContainer<string, long>[]>> _pendingEdits = new Dictionary<string, ObjectsContainer<OperationType, long, ObjectsContainer<string, long>[]>>();
		/// <summary>
		/// List rather than dictionary, so every matching log entry is kept. Each item holds the
		/// fourth regex group, the log id and the second regex group.
		/// </summary>
		private readonly List<ObjectsContainer<string, long, string>> _pendingPayments = new List<ObjectsContainer<string, long, string>>();
		/// <summary>
		/// Keyed by document id, and a second entry for the same id is refused by the parser.
		/// </summary>
		private readonly Dictionary<long, ObjectsContainer<string, long>> _pendingDocumentNumbers = new Dictionary<long, ObjectsContainer<string, long>>();
		/// <summary>
		/// Keyed by the first numeric field of a "c" entry. The value holds the third field and the
		/// log id.
		/// </summary>
		private readonly Dictionary<long, ObjectsContainer<long, long>> _pendingTransformationDocumentsIds = new Dictionary<long, ObjectsContainer<long, long>>();
		/// <summary>
		/// Keyed by the first numeric field of a "t" entry. The value holds the in and out
		/// operation ids and the log id.
		/// </summary>
		private readonly Dictionary<long, ObjectsContainer<long, long, long>> _pendingTransformationsIds = new Dictionary<long, ObjectsContainer<long, long, long>>();
		/// <summary>
		/// Log ids already taken into a pending collection. Every parser checks this set first and
		/// returns true, so seeing an entry a second time adds nothing.
		/// </summary>
		private readonly HashSet<long> _pendingLogEntriesToBeDeleted = new HashSet<long>();
		/// <summary>
		/// TypeNameHandling.All writes and reads .NET type names in the JSON. The binder resolves
		/// type names that carry the listed legacy assembly names.
		/// </summary>
		private readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings()
			{
				TypeNameHandling = TypeNameHandling.All,
				SerializationBinder = new TypeNameCustomAssemblySerializationBinder(new[] { UsersPassword.LegacyAssemblyName, Operation.LegacyAssemblyName, Operation.OldAssemblyName })
			};
		/// <summary>
		/// Read only by CheckForPendingOperations. While false, a rescan only empties the
		/// collections.
		/// </summary>
		private bool _pendingOperationsProcessingEnabled;

		/// <summary>
		/// Holds the time of the last load rather than an expiry moment. The 60-second window is
		/// added where it is checked.
		/// </summary>
		private DateTime _locationsManagementExpiration = DateTime.MinValue;
		private Dictionary<long, string> _locationsManagement;
		private HashSet<long> _locationsLocal;
		private HashSet<long> _locationsLocalOrUnknown;

		/// <summary>
		/// With the default argument, a null result leaves the local location sets unbuilt. The
		/// public properties then return empty sets.
		/// </summary>
		public abstract Guid? GetReplicaId(bool throwDatabaseConnectionExceptions = false);
		public abstract IEnumerable<KeyValuePair<long, string>> GetAllLocationsManagement();
		public abstract void SetManagingReplicaForLocation(long locationId, Guid replicaId);
		public abstract bool GetUsesLots();
		protected abstract void TrackUpdate(string table, string idField, string idValue, string dataField);
		/// <summary>
		/// When this returns false, queued management changes are dropped from memory and their log
		/// entries are not deleted.
		/// </summary>
		protected abstract bool CanProcessManagementChangeRequests();
		/// <summary>
		/// Reports only the request collections. `_pendingLogEntriesToBeDeleted` is left out
		/// because it only marks log ids already taken.
		/// </summary>
		protected bool HasPendingRequests
		{
			get
			{
				lock (_locker)
					return _pendingOperations.Count > 0 || _pendingAnnullations.Count > 0 || _pendingManagementChanges.Count > 0 || _pendingEdits.Count > 0 || _pendingPayments.Count > 0 || _pendingDocumentNumbers.Count > 0 || _pendingTransformationDocumentsIds.Count > 0 || _pendingTransformationsIds.Count > 0;
			}
		}
		/// <summary>
		/// Can return null when GetAllLocationsManagement returns nothing to convert? No:
		/// ToDictionary always yields a dictionary, so after the first access this is never null.
		/// It maps location id to the managing replica's string, empty for an unmanaged location.
		/// </summary>
		public Dictionary<long, string> LocationsManagement
		{
			get
			{
				UpdateLocalAndManagedLocationData();
				return _locationsManagement;
			}
		}

		/// <summary>
		/// Returns an empty set while the replica id cannot be read. In that case the map is
		/// recomputed on every access.
		/// </summary>
		public HashSet<long> AllLocalLocations
		{
			get
			{
				UpdateLocalAndManagedLocationData();
				return _locationsLocal ?? new HashSet<long>();
			}
		}

		/// <summary>
		/// Adds -1 and all unmanaged locations to the local ones. Parsers use this for requests
		/// that may refer to a location not yet assigned.
		/// </summary>
		public HashSet<long> AllLocalOrUnknownLocations
		{
			get
			{
				UpdateLocalAndManagedLocationData();
				return _locationsLocalOrUnknown ?? new HashSet<long>();
			}
		}

		/// <summary>
		/// Rebuilds three caches lazily, each one from the previous. Reloading the map drops both
		/// derived sets, and the local-or-unknown set is built only once the local set exists.
		/// </summary>
		private void UpdateLocalAndManagedLocationData()
		{
			// For example, a map loaded at 10:00:00 is discarded on the first access after
			// 10:01:00.
			if (_locationsManagement != null && _locationsManagementExpiration.AddSeconds(60) < DateTime.Now)
				_locationsManagement = null;

			if (_locationsManagement == null)
			{
				_locationsManagement = GetAllLocationsManagement().ToDictionary(a => a.Key, a => a.Value);
				_locationsManagementExpiration = DateTime.Now;
				_locationsLocal = null;
				_locationsLocalOrUnknown = null;
			}

			// If the replica id is unavailable the set stays null. The whole step is then retried
			// on the next property access.
			if (_locationsLocal == null)
			{
				var replicaId = GetReplicaId();
				if (replicaId != null)
				{
					string replicaIdStr = replicaId.Value.ToString();
					// Uses exact string equality with the Guid's default string form. A map value
					// written in another format would not match.
					_locationsLocal = new HashSet<long>(_locationsManagement.Where(a => a.Value == replicaIdStr).Select(a => a.Key));
				}
			}

			// Built only from a known local set, so a failed replica lookup also leaves this set
			// null.
			if (_locationsLocalOrUnknown == null && _locationsLocal != null)
			{
				_locationsLocalOrUnknown = new HashSet<long>(_locationsLocal);

				// -1 is included only when this replica manages at least one location. With no
				// local locations, only unmanaged locations count.
				if (_locationsLocalOrUnknown.Count > 0)
					_locationsLocalOrUnknown.Add(-1);

				// Null and empty map values both count as unmanaged.
				_locationsLocalOrUnknown.UnionWith(_locationsManagement.Where(a => string.IsNullOrEmpty(a.Value)).Select(a => a.Key));
			}
		}

		/// <summary>
		/// Forces a full reload, including both derived sets, on the next property access.
		/// </summary>
		protected void ReloadLocationsManagement()
		{
			_locationsManagement = null;
		}

		/// <summary>
		/// Records change tracking for a store row only when its secondary location is parsable and
		/// local and the row carries no transfer status.
		/// </summary>
		protected void AfterStoreUpdate(EntityItem item, bool trackingChanges, DataProvider db)
		{
			// A missing, null or non-numeric location id ends the call without tracking.
			if (!item.Values.TryGetValue(Store.SecondaryLocationIdField, out var locationId) || locationId == null || !long.TryParse(locationId.ToString(), out var locationIdLong))
				return;

			if (!AllLocalLocations.Contains(locationIdLong))
				return;

			// transferred to other replica in the meantime (synchronous call from 'TransferItemsBetweenLocations()'
			if (item.Values.TryGetValue(Store.TransferStatusField, out var transferStatus) && transferStatus != null)
				return;

			// When the caller was not already tracking, tracking is switched on just for
			// TrackUpdate. The finally block switches it off again even if TrackUpdate throws, so
			// the caller's tracking state is restored.
			if (!trackingChanges)
				db.EnableTracking();
			try
			{
				// update tracking info (if it isn't already existing)
				TrackUpdate(item.Table, item.IdField, item.IdValue,
					DatabaseRegistry.TrackedTables[item.Table]?.TrackUpdateDataField);
			}
			finally
			{
				if (!trackingChanges)
					db.DisableTracking();
			}
		}

		/// <summary>
		/// Acts on inserted or updated operation rows for local locations. Transfer-in requests and
		/// deleted transfer-outs change store quantities at once, and other rows may register a
		/// pending creation. `useLots` is filled at most once and handed back through `ref`, so a
		/// caller handling many rows queries GetUsesLots only once.
		/// </summary>
		protected void AfterOperationInsertOrUpdate(EntityItem item, ref bool? useLots, bool trackingChanges, long oldAcct, DataProvider db)
		{
			OperationType type;
			SqlHelper dbLogParams;
			long locationId;

			// accumulate pending data
			if (!item.Values.TryGetValue(Operation.LocationIdField, out var locId) || locId == null || !long.TryParse(locId.ToString(), out locationId))
				return;

			if (!AllLocalLocations.Contains(locationId))
				return;

			if (!item.Values.TryGetValue(Operation.OperationTypeField, out var operType))
				return;

			if (!item.Values.TryGetValue(Operation.AcctField, out var returnedAcctObj) || returnedAcctObj == null || !long.TryParse(returnedAcctObj.ToString(), out var returnedAcct))
				return;

			if (!item.Values.TryGetValue(Operation.UsrIdField, out var usrIdObj) || usrIdObj == null || !long.TryParse(usrIdObj.ToString(), out var usrId))
				return;

			// The operation type field is converted through Convert.ToInt32, so a non-numeric
			// value throws instead of returning.
			type = (OperationType)Convert.ToInt32(operType);
			switch (type)
			{
				// transfers in
				case OperationType.TransferItemsInWithinLocationsRequest:
					// The store is updated only when the returned acct is non-negative and differs
					// from the old one. Writing the same acct again, or a negative one, applies
					// nothing twice.
					if (returnedAcct >= 0 && returnedAcct != oldAcct)
					{
						if (useLots == null)
							useLots = GetUsesLots();

						// Every column of the row is passed on as a parameter under its own field
						// name.
						dbLogParams = db.GetSqlHelper();
						dbLogParams.AddParameters(item.Values.Select(a => new DbParam(a.Key, a.Value)).ToArray());
						try
						{
							if (!trackingChanges)
								db.EnableTracking();

							db.ApplyTransferInInsertToStore(dbLogParams, useLots.Value);
						}
						finally
						{
							if (!trackingChanges)
								db.DisableTracking();
						}
					}
					break;

				// deleted transfers out
				case OperationType.TransferItemsOutRequest + 2000:
					// This branch handles the TransferItemsOutRequest type value offset by 2000.
					// The same store delete is applied as in BeforeOperationDelete.
					if (useLots == null)
						useLots = GetUsesLots();

					dbLogParams = db.GetSqlHelper();
					dbLogParams.AddParameters(item.Values.Select(a => new DbParam(a.Key, a.Value)).ToArray());
					try
					{
						if (!trackingChanges)
							db.EnableTracking();

						db.ApplyTransferOutDeleteToStore(dbLogParams, useLots.Value);
					}
					finally
					{
						if (!trackingChanges)
							db.DisableTracking();
					}
					break;

				default:
					// register pending operation
					if (returnedAcct == -3 && DatabaseRegistry.IsPendingCreationAvailable(type, locationId))
					{
						// Only rows whose returned acct is -3 and whose type and location allow
						// pending creation are queued. Rows with the same type, user and location
						// overwrite each other.
						lock (_locker)
							_pendingOperations[$"{type}|{usrId}|{locationId}"] = new ObjectsContainer<OperationType, long, long>(type, usrId, locationId);
					}
					break;
			}
		}

		/// <summary>
		/// Runs before a row is removed, so the row's own values are still available to reverse the
		/// transfer-out in the store. Every other type is ignored.
		/// </summary>
		protected void BeforeOperationDelete(EntityItem item, ref bool? useLots, bool trackingChanges, DataProvider db)
		{
			if (!item.Values.TryGetValue(Operation.OperationTypeField, out var operType))
				return;

			// Only the plain TransferItemsOutRequest value passes here, not the value offset by
			// 2000 that is handled after insert or update.
			if (Convert.ToInt32(operType) != (int)OperationType.TransferItemsOutRequest)
				return;

			// accumulate pending data
			if (!item.Values.TryGetValue(Operation.LocationIdField, out var locId) || locId == null || !long.TryParse(locId.ToString(), out var locationId))
				return;

			if (!AllLocalLocations.Contains(locationId))
				return;

			if (useLots == null)
				useLots = GetUsesLots();

			var dbLogParams = db.GetSqlHelper();
			dbLogParams.AddParameters(item.Values.Select(a => new DbParam(a.Key, a.Value)).ToArray());
			try
			{
				if (!trackingChanges)
					db.EnableTracking();
				db.ApplyTransferOutDeleteToStore(dbLogParams, useLots.Value);
			}
			finally
			{
				if (!trackingChanges)
					db.DisableTracking();
			}
		}

		/// <summary>
		/// Rebuilds every pending collection from the database. Existing in-memory state is
		/// discarded first, so this is the recovery path after restarts or missed callbacks. Runs
		/// entirely under `_locker`.
		/// </summary>
		protected void CheckForPendingOperations()
		{
			lock (_locker)
			{
				_pendingOperations.Clear();
				_pendingAnnullations.Clear();
				_pendingEdits.Clear();
				_pendingPayments.Clear();
				_pendingDocumentNumbers.Clear();
				_pendingTransformationDocumentsIds.Clear();
				_pendingTransformationsIds.Clear();

				_pendingManagementChanges.Clear();

				_pendingLogEntriesToBeDeleted.Clear();

				// All collections stay empty when processing is disabled, which also makes
				// CommitPendingOperations do nothing.
				if (!_pendingOperationsProcessingEnabled)
					return;

				// use, regardless of store configuration (done in order to prevent incorrectly created pending operations 
				// in case of removing store locations or moving store between locations temporarily)
				if (AllLocalLocations.Count > 0)
				{
					// Pending operations are loaded only when this replica manages a location.
					// hasUnknownOrLocalLocation keeps those at local, unmanaged or -1 locations.
					foreach (var pendingOper in Operation.GetAllPending().Where(hasUnknownOrLocalLocation))
					{
						if (DatabaseRegistry.IsPendingCreationAvailable(pendingOper.Value1, pendingOper.Value3))
							_pendingOperations[$"{pendingOper.Value1}|{pendingOper.Value2}|{pendingOper.Value3}"] = pendingOper;
					}
				}

				// wrongly formatted log entries are deleted
				var logEntriesDelete = new List<long>();
				// The page size grows as entries are seen. Fetched again, a larger page starts
				// with entries already handled, which processedLogEntries skips.
				int limit = 100;
				var processedLogEntries = new HashSet<long>();
				while (true)
				{
					// Each known first letter goes to its parser, and a false result marks the
					// entry for deletion. Entries with any other first letter are neither queued
					// nor deleted.
					foreach (var logEntry in InternalLogEntry.GetAll(PendingLogEntriesFilter, limit))
					{
						if (processedLogEntries.Contains(logEntry.Id))
							continue;

						string log = logEntry.Message;
						if (log.StartsWith("a"))
						{
							if (!processAnullationEntry(log, logEntry.Id))
								logEntriesDelete.Add(logEntry.Id);
						}
						else if (log.StartsWith("e"))
						{
							if (!processModificationEntry(log, logEntry.Id))
								logEntriesDelete.Add(logEntry.Id);
						}
						else if (log.StartsWith("p"))
						{
							if (!processPaymentChangeEntry(log, logEntry.Id))
								logEntriesDelete.Add(logEntry.Id);
						}
						else if (log.StartsWith("d"))
						{
							if (!processDocumentNumberChangeEntry(log, logEntry.Id))
								logEntriesDelete.Add(logEntry.Id);
						}
						else if (log.StartsWith("c"))
						{
							if (!processTransformationDocumentsIdsChangeEntry(log, logEntry.Id))
								logEntriesDelete.Add(logEntry.Id);
						}
						else if (log.StartsWith("t"))
						{
							if (!processTransformationsIdsChangeEntry(log, logEntry.Id))
								logEntriesDelete.Add(logEntry.Id);
						}
						else if (log.StartsWith("m"))
						{
							if (!processManagementChangeEntry(log, logEntry.Id))
								logEntriesDelete.Add(logEntry.Id);
						}

						processedLogEntries.Add(logEntry.Id);
					}

					// Example: 100 entries on the first fetch gives limit 200. A refetch then
					// finding 150 distinct entries ends the loop, because 150 < 200.
					if (processedLogEntries.Count < limit)
						break;

					limit += processedLogEntries.Count;
				}

				// Deletes every entry whose parser rejected it: a malformed field, a duplicate
				// document number or a duplicate annullation key.
				InternalLogEntry.Delete(logEntriesDelete.ToArray());
			}
		}

		// calls from Listener only
		protected void AfterInternalLogInsert(EntityItem item)
		{
			// "a" - anulation
			// "m" - management change
			// "e" - edit
			// "t" - transformation
			// "c" - transformation document
			// "d" - document number
			// "p" - payment change

			string log;
			long logIdVal;

			// accumulate pending data
			if (!item.Values.TryGetValue("Log", out var logEntry) || logEntry == null)
				return;

			// The handlers are tried in sequence, and each returns false for a prefix it does not
			// own, so control falls through to the next. Here a false result for a malformed entry
			// only leaves that entry unqueued, without deleting it.
			lock (_locker)
			{
				log = logEntry.ToString();
				logIdVal = Convert.ToInt64(item.IdValue);

				// theoretically, pending operation may be deleted from server before being run to completion on the client
				// in such a case CheckForPendingOperations() could be called in the middle of state when annullation and edit request are added (before all payment related pending operations are added)
				// it's not a problem, since it's only memory structure for decisions whether new pending operation is to be added (thus decision is correct) 
				// and any other data will be processed later and then removed from server after successful completition

				if (processAnullationEntry(log, logIdVal))
					return;
				if (processModificationEntry(log, logIdVal))
					return;
				if (processPaymentChangeEntry(log, logIdVal))
					return;
				if (processDocumentNumberChangeEntry(log, logIdVal))
					return;
				if (processTransformationDocumentsIdsChangeEntry(log, logIdVal))
					return;
				if (processTransformationsIdsChangeEntry(log, logIdVal))
					return;
				processManagementChangeEntry(log, logIdVal);
			}
		}

		/// <summary>
		/// Handles "a" entries. The first four characters are dropped and the rest is split on '|'
		/// into type, user, location and optional further fields. For example, with "7|12|3|45|6"
		/// after the prefix, type 7 and user 12 are queued at location 3 with 45 and 6 as the extra
		/// values. Returns true when the entry is consumed or belongs elsewhere, and false when it
		/// is malformed or a duplicate.
		/// </summary>
		private bool processAnullationEntry(string log, long logId)
		{
			string identStr;

			if (_pendingLogEntriesToBeDeleted.Contains(logId))
				return true;

			if (log.StartsWith("a"))
			{
				// A log shorter than four characters makes Substring throw, so callers depend on
				// well-formed "a" entries.
				string[] splitted = log.Substring(4).Split('|');

				if (splitted.Length < 3 || !long.TryParse(splitted[2], out var locationId))
					return false;
				// An entry for a location managed by another replica counts as handled, and it is
				// not queued for deletion either.
				if (!AllLocalOrUnknownLocations.Contains(locationId))
					return true;

				if (!long.TryParse(splitted[1], out var usrId))
					return false;

				// Convert.ToInt32 throws on a non-numeric type, unlike the TryParse checks around
				// it.
				var opType = (OperationType)Convert.ToInt32(splitted[0]);
				if (DatabaseRegistry.IsPendingCreationAvailable(opType, locationId))
				{
					long operationId = 0;
					if (splitted.Length > 3)
						long.TryParse(splitted[3], out operationId);

					long operationAcct = 0;
					if (splitted.Length > 4)
						long.TryParse(splitted[4], out operationAcct);

					// Location is not part of the key, so two annullations for the same type and
					// user clash even at different locations.
					identStr = $"{opType}|{usrId}";

					lock (_locker)
					{
						// A second entry with the same key returns false. During a full rescan
						// that puts it in the delete list.
						if (_pendingAnnullations.ContainsKey(identStr))
							return false;

						_pendingAnnullations[identStr] = new ObjectsContainer<OperationType, long, long, long, long>(opType, usrId, logId, operationId, operationAcct);
					}
				}
				// Marked as taken even when pending creation is not available for the type. A
				// repeat of this entry then returns true without queuing anything.
				_pendingLogEntriesToBeDeleted.Add(logId);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles "m" entries. Five characters are skipped, the rest splits into a positive
		/// location id and a replica Guid. Only locations this replica currently manages are
		/// accepted, so unmanaged ones are ignored rather than matched.
		/// </summary>
		private bool processManagementChangeEntry(string log, long logId)
		{
			if (_pendingLogEntriesToBeDeleted.Contains(logId))
				return true;

			if (log.StartsWith("m"))
			{
				string[] splitted = log.Substring(5).Split('|');
				if (splitted.Length < 2 || !long.TryParse(splitted[0], out var locationId) || locationId <= 0)
					return false;
				// Returning true here consumes requests for locations this replica does not
				// manage, without deleting them.
				if (!AllLocalLocations.Contains(locationId))
					return true;

				if (!Guid.TryParse(splitted[1], out var replicaId))
					return false;

				_pendingManagementChanges[locationId] = new ObjectsContainer<long, Guid, long>(locationId, replicaId, logId);

				_pendingLogEntriesToBeDeleted.Add(logId);

				return true;
			}

			return false;
		}

		/// <summary>
		/// The pattern is not anchored, so it may match anywhere in the log. Groups are location, a
		/// second number, a third number and a word. For example, "p3|5|9|abc" gives location 3,
		/// keeps "abc" as the first value and "5" as the third.
		/// </summary>
		private bool processPaymentChangeEntry(string log, long logId)
		{
			if (_pendingLogEntriesToBeDeleted.Contains(logId))
				return true;

			// \x7C is the '|' character, written escaped so it is not read as regex alternation.
			var regexRes = Regex.Match(log, @"p(\d+)\x7C(\d+)\x7C(\d+)\x7C(\w+)", RegexOptions.Compiled);
			if (regexRes.Success)
			{
				if (!long.TryParse(regexRes.Groups[1].Value, out var locationId))
					return false;
				if (!AllLocalOrUnknownLocations.Contains(locationId))
					return true;

				// Nothing is keyed here, so two matching entries both reach
				// processPaymentOperations.
				_pendingPayments.Add(new ObjectsContainer<string, long, string>(regexRes.Groups[4].Value, logId, regexRes.Groups[2].Value));

				_pendingLogEntriesToBeDeleted.Add(logId);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles "d" entries: document id, location, then a word. For example, "d40|3|x" queues
		/// text "x" for document 40 when location 3 is local or unmanaged.
		/// </summary>
		private bool processDocumentNumberChangeEntry(string log, long logId)
		{
			if (_pendingLogEntriesToBeDeleted.Contains(logId))
				return true;

			var regexRes = Regex.Match(log, @"d(\d+)\x7C(\d+)\x7C(\w+)", RegexOptions.Compiled);
			if (regexRes.Success)
			{
				if (!long.TryParse(regexRes.Groups[2].Value, out var locationId))
					return false;
				if (!AllLocalOrUnknownLocations.Contains(locationId))
					return true;

				if (!long.TryParse(regexRes.Groups[1].Value, out var documentId) || documentId <= 0)
					return false;

				// An existing entry for the document wins, and a later entry returns false, which
				// a rescan then deletes.
				if (_pendingDocumentNumbers.ContainsKey(documentId))
					return false;

				_pendingDocumentNumbers[documentId] = new ObjectsContainer<string, long>(regexRes.Groups[3].Value, logId);

				_pendingLogEntriesToBeDeleted.Add(logId);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles "c" entries: key id, location and a positive id for the other side. Unlike
		/// document numbers, a later entry for the same key replaces the earlier one.
		/// </summary>
		private bool processTransformationDocumentsIdsChangeEntry(string log, long logId)
		{
			if (_pendingLogEntriesToBeDeleted.Contains(logId))
				return true;

			// Example: "c8|3|120" queues key 8 with 120 and the log id when location 3 is local or
			// unmanaged.
			var regexRes = Regex.Match(log, @"c(\d+)\x7C(\d+)\x7C(\d+)", RegexOptions.Compiled);
			if (regexRes.Success)
			{
				if (!long.TryParse(regexRes.Groups[2].Value, out var locationId))
					return false;
				if (!AllLocalOrUnknownLocations.Contains(locationId))
					return true;

				if (!long.TryParse(regexRes.Groups[1].Value, out var transformationId) || transformationId <= 0)
					return false;

				if (!long.TryParse(regexRes.Groups[3].Value, out var documentIdIn) || documentIdIn <= 0)
					return false;

				_pendingTransformationDocumentsIds[transformationId] = new ObjectsContainer<long, long>(documentIdIn, logId);

				_pendingLogEntriesToBeDeleted.Add(logId);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles "t" entries: key id, location, then two positive operation-side ids. For
		/// example, "t8|3|120|121" stores 120 and 121 under key 8.
		/// </summary>
		private bool processTransformationsIdsChangeEntry(string log, long logId)
		{
			if (_pendingLogEntriesToBeDeleted.Contains(logId))
				return true;

			var regexRes = Regex.Match(log, @"t(\d+)\x7C(\d+)\x7C(\d+)\x7C(\d+)", RegexOptions.Compiled);
			if (regexRes.Success)
			{
				if (!long.TryParse(regexRes.Groups[2].Value, out var locationId))
					return false;
				if (!AllLocalOrUnknownLocations.Contains(locationId))
					return true;

				if (!long.TryParse(regexRes.Groups[1].Value, out var transformationId) || transformationId <= 0)
					return false;

				if (!long.TryParse(regexRes.Groups[3].Value, out var operationIdIn) || operationIdIn <= 0)
					return false;
				if (!long.TryParse(regexRes.Groups[4].Value, out var operationIdOut) || operationIdOut <= 0)
					return false;

				// A later entry for the same key replaces the earlier one, and the earlier log id
				// is no longer referenced here.
				_pendingTransformationsIds[transformationId] = new ObjectsContainer<long, long, long>(operationIdIn, operationIdOut, logId);

				_pendingLogEntriesToBeDeleted.Add(logId);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles "e" entries. Each entry is one chunk of a serialized edit request split over
		/// several log rows: type, operation id, location, chunk count, chunk index, then the text.
		/// For example, "e7|45|3|2|0|{..." fills slot 0 of a two-slot array under the key for type
		/// 7, operation 45, location 3.
		/// </summary>
		private bool processModificationEntry(string log, long logId)
		{
			if (_pendingLogEntriesToBeDeleted.Contains(logId))
				return true;
			// The final group is `.*`, so the chunk text may contain '|' and may even be empty.
			var regexRes = Regex.Match(log, @"e(\d+)\x7C(\d+)\x7C(\d+)\x7C(\d+)\x7C(\d+)\x7C(.*)", RegexOptions.Compiled);
			if (regexRes.Success)
			{
				if (!long.TryParse(regexRes.Groups[3].Value, out var locationId))
					return false;
				if (!AllLocalOrUnknownLocations.Contains(locationId))
					return true;

				if (!long.TryParse(regexRes.Groups[2].Value, out var operId))
					return false;

				var operType = (OperationType)Convert.ToInt32(regexRes.Groups[1].Value);
				// Types that no longer allow pending edits are consumed as handled. Their log
				// entries are not added to the delete list.
				if (!DatabaseRegistry.IsPendingEditAvailable(operType))
					return true;

				if (!int.TryParse(regexRes.Groups[4].Value, out var paramsCount))
					return false;

				if (!int.TryParse(regexRes.Groups[5].Value, out var paramNumber))
					return false;

				// The chunk count is part of the key, so chunks declaring different totals never
				// mix in one array.
				string regKey = $"{operType}|{operId}|{locationId}|{paramsCount}";
				// A chunk index outside 0..count-1 makes the array write throw instead of
				// returning false.
				if (_pendingEdits.TryGetValue(regKey, out var data))
					data.Value3[paramNumber] = new ObjectsContainer<string, long>(regexRes.Groups[6].Value, logId);
				else
				{
					var arr = new ObjectsContainer<string, long>[paramsCount];
					arr[paramNumber] = new ObjectsContainer<string, long>(regexRes.Groups[6].Value, logId);
					_pendingEdits[regKey] = new ObjectsContainer<OperationType, long, ObjectsContainer<string, long>[]>(operType, operId, arr);
				}
				_pendingLogEntriesToBeDeleted.Add(logId);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Runs the drains in a fixed order while holding `_locker`. Pending creations that fail
		/// while edits or annullations are queued are held back and retried by
		/// processDeleteOperations only after edits and annullations have run.
		/// </summary>
		protected void CommitPendingOperations()
		{
			lock (_locker)
			{
				// new operations
				var annulsferrersCreationFailed = processNewOperations();

				// Edits (modification)
				processEditOperations();

				// Annullations
				processAnullationOperations();

				// failed new operations
				processDeleteOperations(annulsferrersCreationFailed);

				// payments
				processPaymentOperations();

				// payment changes
				processDocumentNumberOperations();

				// document numbers
				processTransformationDocumentIdOperations();

				// transformation usages
				processTransformationOperations();

				// Management flags
				processManagementChangeOperations();
			}
		}

		/// <summary>
		/// Tries to save each pending creation and returns those it deferred. Log entries are never
		/// deleted here.
		/// </summary>
		private List<ObjectsContainer<OperationType, long, long>> processNewOperations()
		{
			ObjectsContainer<OperationType, long, long> data;
			Operation oper;
			// failed annulsferrers creations
			var failed = new List<ObjectsContainer<OperationType, long, long>>();
			foreach (var pendingOper in _pendingOperations)
			{
				data = pendingOper.Value;

				int i = 0;
				oper = null;
				// Repeats while GetPending still returns an operation, at most six passes (the
				// condition is checked with i at 0 through 5). A number-reservation failure leaves
				// oper set, so it is retried within this loop.
				do
				{
					try
					{
						oper = Operation.GetPending(data.Value1, data.Value2, data.Value3);
						oper?.CommitPendingAsSaved();
					}
					catch (DbConnectionLostException)
					{
						throw;
					}
					catch (OperationNumberReservationException)
					{
						// a number of retries has to be done later; don't delete log (Operation.GetNextOperationNumber() retries reservation later)
					}
					catch (Exception ex)
					{
						// While any edit or annullation is queued, a failure is deferred without
						// logging or annulling. The dependent request may succeed later and let a
						// retry go through.
						bool ignoreError = false;
						// some documents weren't created and there are pending Annulsferrers creations
						// related Annulsferrers creation can fail because of link to pending operation (to be rechecked)
						if (_pendingEdits.Count > 0 || _pendingAnnullations.Count > 0)
						{
							// ignore error
							failed.Add(data);
							ignoreError = true;
						}

						if (!ignoreError)
						{
							ErrorHandling.LogException(ex, severity: ErrorSeverity.Undefined);

							// With nothing queued that could depend on it, the failed creation is
							// fetched again and annulled. An insufficient-availability failure
							// naming an item also gets a readable application log entry.
							oper = Operation.GetPending(data.Value1, data.Value2, data.Value3);
							if (oper == null)
								break; // log entries who created them has to be deleted, since they can't be executed

							try
							{
								oper.Annul();

								if (ex is InsufficientItemAvailabilityException insufficientException && !string.IsNullOrWhiteSpace(insufficientException.ItemName))
								{
									// For store recalculation the message names the location, else
									// the location tag, else the management group name.
									if (data.Value1 == OperationType.RecalculateStoreRequest)
									{
										string locName = null;
										if (insufficientException.LocationId != null)
											locName = Location.Cache.GetById(insufficientException.LocationId.Value)?.Name;
										else if (insufficientException.LocationTypeId != null)
											locName = LocationsTag.Cache.GetById(insufficientException.LocationTypeId.Value)?.Name;

										string logMsg = string.Format(Translator.GetString("replicationRecalculateStoreFail"), locName ?? ManagementGroup.ManagementGroupNameCached);
										ApplicationLogEntry.AddNew(logMsg);
									}
									else
									{
										string logMsg = string.Format(Translator.GetString("replicationStoreUpdateFail"), Translator.GetOperationTypeGlobalName(data.Value1), BusinessDomain.GetFormattedDate(oper.Date), insufficientException.ItemName);
										ApplicationLogEntry.AddNew(logMsg);
									}
								}
							}
							catch (Exception annullationEx)
							{
								ErrorHandling.LogException(annullationEx, severity: ErrorSeverity.Undefined);

								// ignore error, try to process rest of the data
								failed.Add(data);
							}
						}
					}
				} while (i++ < 5 && oper != null);

				// log entries are deleted later (usually when objects are actually created)
				// deleting log entries regardless of actual creation would cause that pending operation will be missing from database forever
			}
			// Cleared even for deferred items, which only the returned list still holds.
			_pendingOperations.Clear();

			return failed;
		}

		/// <summary>
		/// Applies complete edit requests. Those that fail are retried in rounds, as long as each
		/// round commits at least one; a round with no progress logs and drops the rest. Returns
		/// true if any key was removed as processed.
		/// </summary>
		private bool processEditOperations()
		{
			var processedKeys = new List<string>();
			var failedAnnulsferrers = new List<ObjectsContainer<string, OperationEditRequest, long[], OperationType, long>>();
			foreach (var item in _pendingEdits)
			{
				var data = item.Value;
				var logIds = data.Value3;

				// Requests with any chunk still missing stay queued untouched for a later commit.
				if (!logIds.Any(l => l == null))
				{
					// A type that lost edit support since parsing has its chunks' log entries
					// deleted without applying anything.
					if (!DatabaseRegistry.IsPendingEditAvailable(data.Value1))
					{
						// no handling is done for current operation - delete log entries
						InternalLogEntry.Delete(logIds.Select(t => t.Value2).ToArray());
						processedKeys.Add(item.Key);
						continue;
					}

					OperationEditRequest opEditRequest = null;
					try
					{
						// Chunks are joined in index order into one JSON text, then deserialized
						// with the type-name settings.
						opEditRequest = JsonConvert.DeserializeObject<OperationEditRequest>(string.Join(string.Empty, logIds.Select(t => t.Value1)), _jsonSettings);
						var operation = opEditRequest?.Operation;

						if (operation != null)
						{
							using (var trans = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
							{
								// When this check reports a saved modification, the edit is logged
								// as rejected instead of committed. The transaction is still
								// completed and the logs deleted.
								if (operation.CheckForSavedModification(true, true))
								{
									// hopefully not possible, but just for safety - if actual object was changed and annulled (automatically) in the mean time
									ApplicationLogEntry.AddNew(string.Format(Translator.GetString("operationEditsRejectedRelatedOperationAnnulled"), Translator.GetOperationTypeGlobalName(operation.OperationType), Operation.GetFormattedOperationNumber(operation.Id)));
								}
								else
								{
									// Payments are replaced only when the request carries a list.
									// A null list leaves the operation's payments as they are.
									if (opEditRequest.Payments != null)
									{
										operation.Payments.Clear();
										operation.Payments.AddRange(opEditRequest.Payments);
									}
									operation.Commit();
								}
								trans.Complete();
							}
						}

						InternalLogEntry.Delete(logIds.Select(a => a.Value2).ToArray());
						processedKeys.Add(item.Key);
					}
					catch (DbConnectionLostException)
					{
						throw;
					}
					catch (Exception)
					{
						// related Annulsferrers creation can fail due to failed original document and edits can fail too (they are dependent too)
						failedAnnulsferrers.Add(new ObjectsContainer<string, OperationEditRequest, long[], OperationType, long>(item.Key, opEditRequest, logIds.Select(a => a.Value2).ToArray(), data.Value1, data.Value2));
					}
				}
			}

			// Example: failed edits A and B, with B depending on A. Round one commits A only, so
			// processed 1 and failed 1, and the loop runs again. Round two commits B, so the loop
			// ends with nothing failing.
			List<ObjectsContainer<string, OperationEditRequest, long[], OperationType, long>> actFailedAnnulsferrers = failedAnnulsferrers;
			bool removed = false;
			// Keys processed in the last round are removed at the top of the next round, or after
			// the loop.
			do
			{
				foreach (var key in processedKeys)
				{
					_pendingEdits.Remove(key);
					removed = true;
				}

				failedAnnulsferrers = new List<ObjectsContainer<string, OperationEditRequest, long[], OperationType, long>>();
				processedKeys.Clear();
				var failedExceptions = new List<Exception>();
				// Each retry gets its own transaction. Complete is called even after a failed
				// commit.
				foreach (var item in actFailedAnnulsferrers)
				{
					using (var trans = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
					{
						try
						{
							item.Value2.Operation.Commit();
							InternalLogEntry.Delete(item.Value3);
							processedKeys.Add(item.Value1);
						}
						catch (Exception ex)
						{
							failedAnnulsferrers.Add(item);
							failedExceptions.Add(ex);
						}

						trans.Complete();
					}
				}

				// Progress is measured per round. In a round where nothing commits, every
				// remaining failure is logged, its logs deleted and its key dropped.
				if (processedKeys.Count == 0 && failedAnnulsferrers.Count > 0)
				{
					// no progress - give up on remaining edits
					for (int i = 0; i < failedAnnulsferrers.Count; i++)
					{
						var item = failedAnnulsferrers[i];
						var ex = failedExceptions[i];

						ErrorHandling.LogException(ex, severity: ErrorSeverity.Undefined);

						if (ex is InsufficientItemAvailabilityException insufficientException && !string.IsNullOrWhiteSpace(insufficientException.ItemName))
						{
							string logMsg = string.Format(Translator.GetString("replicationOperationModificationFail"), Translator.GetOperationTypeGlobalName(item.Value4), Operation.GetFormattedOperationNumber(item.Value5), insufficientException.ItemName);
							ApplicationLogEntry.AddNew(logMsg);
						}

						InternalLogEntry.Delete(item.Value3);
						_pendingEdits.Remove(item.Value1);
					}
				}

				actFailedAnnulsferrers = failedAnnulsferrers;
			}
			while (processedKeys.Count > 0 && failedAnnulsferrers.Count > 0);

			// Removes keys committed in the final round, which the loop body did not reach.
			foreach (var key in processedKeys)
			{
				_pendingEdits.Remove(key);
				removed = true;
			}

			return removed;
		}

		/// <summary>
		/// Annuls queued operations and deletes each annullation's log entry, whether it succeeded,
		/// found nothing or failed. The exception is the case where the target still resolves to
		/// -3, which is left for later. Returns true if at least one operation was annulled.
		/// </summary>
		private bool processAnullationOperations()
		{
			ObjectsContainer<OperationType, long, long, long, long> data;
			long usrId;
			bool success = false;
			foreach (var pendingAnulsf in _pendingAnnullations)
			{
				data = pendingAnulsf.Value;

				try
				{
					usrId = data.Value2;
					// With user -3 and a positive fifth field, the real id is looked up from that
					// value. A -3 result means it is still pending, so the entry is skipped and
					// its log kept for a later rescan.
					if (usrId == -3 && data.Value5 > 0)
					{
						var id = Operation.GetIdByDetailId(data.Value5);
						if (!id.HasValue)
						{
							// if operation wasn't created at all, annullation log entry can be deleted
							InternalLogEntry.Delete(data.Value3);

							continue;
						}
						if (id == -3)
							continue;
						usrId = id.Value;
					}

					// A null result means nothing to annul, and the log entry is still deleted
					// below.
					var operation = Operation.GetById(data.Value1, usrId);
					if (operation != null)
					{
						using (var trans = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
						{
							// The fourth log field, when positive, becomes LoggedUserId. The
							// workstation is always this one.
							if (data.Value4 > 0)
								operation.LoggedUserId = data.Value4;
							operation.WorkstationId = BusinessDomain.CurrentWorkstation.Id;

							operation.Annul();
							success = true;

							trans.Complete();
						}
					}

					InternalLogEntry.Delete(data.Value3);
				}
				catch (DbConnectionLostException)
				{
					throw;
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, severity: ErrorSeverity.Undefined);
					InternalLogEntry.Delete(data.Value3);
				}
			}
			_pendingAnnullations.Clear();
			return success;
		}

		/// <summary>
		/// Retries the creations that processNewOperations deferred. Each failure is logged, and
		/// the operation is then annulled in its own transaction, with annulment errors only
		/// logged.
		/// </summary>
		private static void processDeleteOperations(List<ObjectsContainer<OperationType, long, long>> failedOperations)
		{
			ObjectsContainer<OperationType, long, long> data;
			Operation oper;

			foreach (var pendingOper in failedOperations)
			{
				data = pendingOper;

				try
				{
					// Fetched again because the earlier attempt may have saved it in the meantime.
					// A null result skips the commit.
					oper = Operation.GetPending(data.Value1, data.Value2, data.Value3);
					if (oper != null)
					{
						using (var trans = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
						{
							oper.CommitPendingAsSaved();
							trans.Complete();
						}
					}
				}
				catch (DbConnectionLostException)
				{
					throw;
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, severity: ErrorSeverity.Undefined);
					oper = Operation.GetPending(data.Value1, data.Value2, data.Value3);
					if (oper == null)
						return;

					using (var trans = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
					{
						try
						{
							oper.Annul();
						}
						catch (Exception annullationEx)
						{
							ErrorHandling.LogException(annullationEx, severity: ErrorSeverity.Undefined);
						}
						trans.Complete();
					}
				}
			}
		}

		/// <summary>
		/// Saves queued payments, each in its own transaction, and deletes its log entry afterwards
		/// or on failure. The exception is a payment whose operation still resolves to -3, which
		/// keeps its log entry.
		/// </summary>
		private void processPaymentOperations()
		{
			ObjectsContainer<string, long, string> item;
			foreach (var pendingPayment in _pendingPayments)
			{
				item = pendingPayment;

				try
				{
					// When the third value equals BooleanExpression.NullIdValueString nothing is
					// deserialized, and only the log entry is deleted.
					if (item.Value3 != BooleanExpression.NullIdValueString)
					{
						var payment = JsonConvert.DeserializeObject<Payment>(item.Value1, _jsonSettings);
						if (payment != null)
						{
							using (var trans = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
							{
								// check if payment can be shared - it has to be bound to something existing / to be created (payee)
								if (item.Value3.StartsWith("n"))
								{
									// The text after "n" is parsed as a detail id and resolved to
									// an operation id, and a non-numeric rest throws into the
									// catch below.
									var createId = Operation.GetIdByDetailId(Convert.ToInt64(item.Value3.Substring(1)));
									// `continue` leaves the using block without Complete, so
									// nothing is committed and the log entry stays.
									if (createId == -3)
										continue;

									// No operation for the detail id: the payment type is offset
									// by 2000 and its OperationId set to -3.
									if (createId == null)
									{
										// sharing payment between operations (based on operation identification number)
										payment.OperationType = payment.OperationType + 2000;
									}

									payment.OperationId = createId ?? -3;
								}

								// Relations are not committed along with the payment.
								payment.CommitChanges(commitRelations: false);

								trans.Complete();
							}
						}
					}
					InternalLogEntry.Delete(item.Value2);
				}
				catch (DbConnectionLostException)
				{
					throw;
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, severity: ErrorSeverity.Undefined);
					InternalLogEntry.Delete(item.Value2);
				}
			}
			_pendingPayments.Clear();
		}

		/// <summary>
		/// Applies queued payment document numbers. A payment is committed only when it still
		/// exists with the same operation type.
		/// </summary>
		private void processDocumentNumberOperations()
		{
			ObjectsContainer<string, long> item;
			Payment payment, dbPayment;
			foreach (var itemKeyVal in _pendingDocumentNumbers)
			{
				item = itemKeyVal.Value;
				try
				{
					using (var trans = new DbTransaction(BusinessDomain.DataAccessProvider, IsolationLevel.ReadCommitted))
					{
						payment = JsonConvert.DeserializeObject<Payment>(item.Value1, _jsonSettings);
						if (payment != null)
						{
							// A payment no longer present is skipped without deleting its log
							// entry.
							dbPayment = Payment.GetById(payment.Id);
							if (dbPayment == null)
								continue;

							// A type mismatch skips the commit but still deletes the log entry
							// below.
							if (dbPayment.OperationType == payment.OperationType)
								payment.CommitChanges(true);
						}
						InternalLogEntry.Delete(item.Value2);
						trans.Complete();
					}
				}
				catch (DbConnectionLostException)
				{
					throw;
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, severity: ErrorSeverity.Undefined);
					InternalLogEntry.Delete(item.Value2);
				}
			}
			_pendingDocumentNumbers.Clear();
		}

		/// <summary>
		/// Resolves the stored id to an operation. A positive result links the key's document to
		/// that operation, null deletes the document, and -3 defers with the log kept.
		/// </summary>
		private void processTransformationDocumentIdOperations()
		{
			foreach (var itemKeyVal in _pendingTransformationDocumentsIds)
			{
				var item = itemKeyVal.Value;
				try
				{
					long? operId = Operation.GetIdByDetailId(item.Value1);
					if (operId == -3)
						continue;

					// Results of 0 or negative values other than -3 change nothing and only delete
					// the log entry.
					if (operId > 0)
					{
						InvoiceBase.SetOperationNumberForDocumentId(itemKeyVal.Key, operId.Value);
					}
					else if (operId == null)
					{
						InvoiceBase.DeleteDocumentById(itemKeyVal.Key);
					}

					InternalLogEntry.Delete(item.Value2);
				}
				catch (DbConnectionLostException)
				{
					throw;
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, severity: ErrorSeverity.Undefined);
					InternalLogEntry.Delete(item.Value2);
				}
			}
			_pendingTransformationDocumentsIds.Clear();
		}

		/// <summary>
		/// Links a transformation to its in and out operations once both ids resolve to real
		/// operations.
		/// </summary>
		private void processTransformationOperations()
		{
			foreach (var itemKeyVal in _pendingTransformationsIds)
			{
				var item = itemKeyVal.Value;
				try
				{
					// Either side still resolving to -3 defers the whole entry with its log kept.
					long? operationIn = Operation.GetIdByDetailId(item.Value1);
					if (operationIn == -3)
						continue;
					long? operationOut = Operation.GetIdByDetailId(item.Value2);
					if (operationOut == -3)
						continue;

					// Null or non-positive on either side skips the update, but the log entry is
					// still deleted.
					if (operationIn > 0 && operationOut > 0)
					{
						var transformation = Transformation.GetById(itemKeyVal.Key);
						transformation.FromOperationId = operationIn.Value;
						transformation.ToOperationId = operationOut.Value;
						transformation.CommitChanges();
					}

					InternalLogEntry.Delete(item.Value3);
				}
				catch (DbConnectionLostException)
				{
					throw;
				}
				catch (Exception ex)
				{
					ErrorHandling.LogException(ex, severity: ErrorSeverity.Undefined);
					InternalLogEntry.Delete(item.Value3);
				}
			}
			_pendingTransformationsIds.Clear();
		}

		/// <summary>
		/// Reassigns managing replicas for queued locations when the subclass allows it.
		/// </summary>
		private void processManagementChangeOperations()
		{
			if (_pendingManagementChanges.Count > 0)
			{
				if (CanProcessManagementChangeRequests())
				{
					foreach (var item in _pendingManagementChanges)
					{
						SetManagingReplicaForLocation(item.Value.Value1, item.Value.Value2);
						InternalLogEntry.Delete(item.Value.Value3);

						_locationsManagement = null; // explicit updating - update local structure immediatelly (otherwise doc for which pending management request was applied can appear in another part of program directly after auto-refresh)
					}
				}
				// Cleared whether or not the requests were applied. Skipped requests come back
				// only through a later CheckForPendingOperations rescan of the log.
				_pendingManagementChanges.Clear();
			}
		}

		/// <summary>
		/// Takes effect at the next CheckForPendingOperations. Live log inserts are queued
		/// regardless of this flag.
		/// </summary>
		public void EnablePendingOperationsProcessing()
		{
			_pendingOperationsProcessingEnabled = true;
		}

		public void DisablePendingOperationsProcessing()
		{
			_pendingOperationsProcessingEnabled = false;
		}

		/// <summary>
		/// Value3 is the location id of a pending operation, checked against local, unmanaged and
		/// -1.
		/// </summary>
		private bool hasUnknownOrLocalLocation(ObjectsContainer<OperationType, long, long> container)
		{
			return AllLocalOrUnknownLocations.Contains(container.Value3);
		}
	}
}
