using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Data.SQL;
using BulkInsertGroup = Warehouse.Data.ObjectsContainer<string, string, System.Collections.Generic.List<System.Collections.Generic.List<Warehouse.Data.DbParam>>, System.Collections.Generic.List<Warehouse.Sync.Common.EntityItem>>;

/// <summary>
/// Implementation of a client-side data-store SQL adapter for sync
/// </summary>
internal abstract class SqlSyncAdapter<DataProviderType, DataSyncProvisionerType>
	: DatabaseAdapterBase, IClientManagingAdapter, IClientSyncAdapter, ISyncAdapter, ISyncProvisioner
	where DataProviderType : Warehouse.Data.SQL.DataProvider
	where DataSyncProvisionerType : SchemaMigratorBase
{
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="dataProvider">Data provider to be used by this adapter</param>
	protected SqlSyncAdapter(DataProviderType dataProvider)
	{
		this.DataProvider = dataProvider;
	}

	#region Sync procedure
	#region Local structures and state
	/// <summary>
	/// Data provider used by this SQL adapter
	/// </summary>
	protected DataProviderType DataProvider;

	/// <summary>
	/// Configuration ID under which the shared configuration entries are stored
	/// </summary>
	private const long DefaultConfigId = -100L;
	/// <summary>
	/// For how long will the cache for the current replica ID and running state be valid?
	/// </summary>
	private const int _ReplicaIdCacheTimeout = 60; // In seconds
	/// <summary>
	/// Cached replica ID for the set time
	/// </summary>
	private static Guid? _ReplicaId;
	/// <summary>
	/// Server for which the cache was filled
	/// </summary>
	private static string _CachedReplicaIdServer;
	/// <summary>
	/// Database for which the cache was filled
	/// </summary>
	private static string _CachedReplicaIdDatabase;
	/// <summary>
	/// Time at which the data in the cache was last updated
	/// </summary>
	private static DateTime _CachedReplicaIdTime = DateTime.MinValue;
	/// <summary>
	/// Last replica ID that was read or set, used to restore it when it is missing in the database
	/// </summary>
	private static Guid _PendingReplicaIdValueToUse;
	/// <summary>
	/// Server for which the last sync tick count was cached
	/// </summary>
	private static string _LastSyncTickCountCachedServer;
	/// <summary>
	/// Database for which the last sync tick count was cached
	/// </summary>
	private static string _LastSyncTickCountCachedDatabase;
	/// <summary>
	/// Cached last sync tick count
	/// </summary>
	private static long _LastSyncTickCountCachedValue = -1L;
	/// <summary>
	/// Indicates whether the local configuration table was found to have the expected structure
	/// </summary>
	private static bool? _LocalConfigStructureVerified;
	/// <summary>
	/// Stores the last known value for the schema version config value
	/// </summary>
	private int _LastKnownSchemaVersionValue = -1;
	/// <summary>
	/// Stores the last known value for the language config value
	/// </summary>
	private int _LastKnownLanguageValue = -1;
	/// <summary>
	/// Stores the last known value for the schema check config value
	/// </summary>
	private bool _LastKnownSchemaCheckValue;
	/// <summary>
	/// Stores a value indicating whether the replica is initialized
	/// </summary>
	private bool? _ReplicaInitialized;
	/// <summary>
	/// Error text, if the last provisioning operation went wrong
	/// </summary>
	private string _LastError;
	/// <summary>
	/// Indicates whether the config was changed
	/// </summary>
	private bool _ConfigChanged;
	/// <summary>
	/// Cached local variable that holds the schema version, so that it doesn't have to be queried twice for the same adapter instance
	/// </summary>
	private string _GetSchemaVersion;
	/// <summary>
	/// List of command handlers to execute custom management actions on this adapter
	/// </summary>
	private ISyncCommandHandler[] _CustomSyncCommandHandlers = new ISyncCommandHandler[] {};
	/// <summary>
	/// Column names of the local tables, read from the database when first needed
	/// </summary>
	private readonly Dictionary<string, HashSet<string>> _TableColumnsCache = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
	#endregion

	/// <summary>
	/// Creates the schema provisioner used to set up change tracking
	/// </summary>
	protected abstract DataSyncProvisionerType CreateProvisioner();

	#region Adapter methods
	/// <summary>
	/// List of command handlers to execute custom management actions on this adapter
	/// </summary>
	public ISyncCommandHandler[] CustomSyncCommandHandlers
	{
		set
		{
			_CustomSyncCommandHandlers = value;
		}
	}
	/// <summary>
	/// Error text, if the last provisioning operation went wrong
	/// </summary>
	public string LastError
	{
		get
		{
			return _LastError;
		}
	}

	/// <summary>
	/// Indicates whether the config was changed
	/// </summary>
	public bool ConfigChanged
	{
		get
		{
			return _ConfigChanged;
		}
		set
		{
			_ConfigChanged = value;
		}
	}

	public bool CheckProvisioned(bool requestsSchemaCheck, Action doBeforeProvision, Action<double> progressCallback)
	{
		int schemaVersion;
		int languageCode;
		bool schemaCheck;
		Version result = DatabaseProvisioningVersion(out schemaVersion, out languageCode, out schemaCheck);
		this._LastKnownSchemaVersionValue = schemaVersion;
		this._LastKnownLanguageValue = languageCode;
		// A stored configuration without schema check but a caller requesting it still counts as a
		// mismatch and forces reprovisioning below.
		this._LastKnownSchemaCheckValue = schemaCheck || requestsSchemaCheck;
		// Null covers both "never provisioned" and an unreadable stored version string, so a
		// malformed entry is treated as not provisioned.
		if(result == null)
			return false; // No provisioning performed so far

		// Reprovisions when the stored client version is older than the current one or the schema
		// check flag changes; a newer stored version is left alone.
		if(new Version(StringResources.GetString(-1678049381)) > result || this._LastKnownSchemaCheckValue != schemaCheck)
		{
			// Held on the shared configuration lock so two callers cannot reprovision the same
			// database at once.
			lock(((ConfigurationProvider)BusinessDomain.AppConfiguration).SyncRoot)
			{
				if(doBeforeProvision != null)
					doBeforeProvision();
				RequestProvisioning(this._LastKnownSchemaVersionValue, this._LastKnownLanguageValue, this._LastKnownSchemaCheckValue, progressCallback);
			}
		}
		// True means provisioning data existed, whether or not reprovisioning was run now.
		return true;
	}

	/// <summary>
	/// Synchronization provisioning support
	/// </summary>
	/// <param name="requestsSchemaVersion">Schema version for the provisioning being requested</param>
	/// <param name="requestsSchemaCheck">Indicates whether schema checks should be done at provisioning time</param>
	/// <param name="progressCallback">Callback to indicate progress. If no callback is provided, a default one will do nothing</param>
	/// <param name="replicaId">Replica ID to be set in the database as part of the provisioning</param>
	/// <param name="languageCode">Language to be requested</param>
	public virtual void Provision(int requestsSchemaVersion, int languageCode, bool requestsSchemaCheck, Action<double> progressCallback, Guid replicaId)
	{
		// Advance
		if(progressCallback == null)
			progressCallback = (_) => { }; // Do nothing
		progressCallback(5);

		#region Provisioning
		var sqlAdapter = this.CreateProvisioner();
		// The second argument is false here and true in RequestProvisioning; initial provisioning
		// and reprovisioning pass different values.
		sqlAdapter.ApplyMigrations(requestsSchemaCheck, false);
		this.OnCreateTables();
		this.CreateDatabaseExtendedLogic();
		// Replica ID
		SetReplicaId(replicaId);
		// Progress runs from 10 to 100 over the tables; with one table the first step already
		// reports 100. An empty registry would divide by zero, but no step runs then.
		var tableCount = DatabaseRegistry.TrackedTables.Count;
		var processingTableIndex = 1;
		foreach(var curTable in DatabaseRegistry.TrackedTables)
		{
			// Advance
			progressCallback(10 + processingTableIndex * 90 / tableCount);

			sqlAdapter.CreateChangeTriggers(curTable, requestsSchemaVersion, languageCode, requestsSchemaCheck);

			processingTableIndex++;
		}
		// Global provisioning
		this.StoreProvisionState(requestsSchemaVersion, languageCode, requestsSchemaCheck);
		#endregion
	}

	/// <summary>
	/// Desprovisioning support
	/// </summary>
	/// <param name="progressCallback">Callback to indicate progress. If no callback is provided, a default one will do nothing</param>
	public virtual void Deprovision(Action<double> progressCallback)
	{
		// Advance
		if(progressCallback == null)
			progressCallback = (_) => { }; // Do nothing
		progressCallback(5);

		#region Deprovisioning
		// Replica data (local and remote, so that the replica must be configured again)
		this.DataProvider.DeleteLocalConfig(ConfigKeyReplicaInitialized);
		this.DataProvider.DeleteLocalConfig(ConfigKeyReplicaId);
		this.DataProvider.DeleteLocalConfig(ConfigKeyLastSyncTickCount);
		this.DataProvider.DeleteLocalConfig(ConfigKeyProvisioningVersion);
		this.DataProvider.DeleteLocalConfig(ConfigKeyLastSyncTime);
		// Remote
		this.DataProvider.DeleteConfiguration(ConfigKeyReplicaInitialized, DefaultConfigId);
		this.DataProvider.DeleteConfiguration(ConfigKeyReplicaId, DefaultConfigId);
		this.DataProvider.DeleteConfiguration(ConfigKeyLastSyncTickCount, DefaultConfigId);
		this.DataProvider.DeleteConfiguration(ConfigKeyProvisioningVersion, DefaultConfigId);
		this.DataProvider.DeleteConfiguration(ConfigKeyLastSyncTime, DefaultConfigId);
		ServiceHelper.ClearAllServiceConfiguration();
		// Advance
		progressCallback(10);

		// Triggers are dropped only after the configuration is gone, so no trigger logs the
		// configuration deletions above.
		var sqlAdapter = this.CreateProvisioner();
		var tableCount = DatabaseRegistry.TrackedTables.Count;
		var processingTableIndex = 1;
		foreach(var curTable in DatabaseRegistry.TrackedTables)
		{
			// Advance
			progressCallback(10 + processingTableIndex * 80 / tableCount);

			sqlAdapter.DropChangeTriggers(curTable);

			processingTableIndex++;
		}
		// Global de-provisioning
		sqlAdapter.DropLegacyObjects();
		// Resets the provider's cached last auto ID that the dropped triggers used to feed.
		this.DataProvider.ResetLastAutoIdFromTrigger();
		// -1- Done
		progressCallback(100);
		#endregion
	}

	/// <summary>
	/// Provides support for converting identity fields to big integers, without changing actual values
	/// </summary>
	public void ConvertToBigIds(Action<double> progressCallback, Warehouse.Data.SQL.DataProvider dataProvider)
	{
		// Onward!
		if(progressCallback == null)
			progressCallback = (_) => { };
		var tableCount = DatabaseRegistry.TrackedTables.Count;
		var processingTableIndex = 1;
		foreach(var curTable in DatabaseRegistry.TrackedTables)
		{
			// Advance
			progressCallback(5 + processingTableIndex * 95 / tableCount);

			// Custom ID tables keep their own ID field type; only foreign ID fields of such tables
			// are widened.
			var tableFields = new List<string>();
			// Identity id field for this table if not custom id generation
			if(!curTable.CustomIdGeneration)
				tableFields.Add(curTable.IdField);
			// And fields that are part of foreign IDs for this table (we need to add them always as sometimes the field name does not match the table ID field name)
			tableFields.AddRange(curTable.ForeignIds
					.Select((curForeign) => curForeign.LocalIdField)
					.Distinct()
				);

			dataProvider.ConvertTableForBigIds(curTable.Table, tableFields.ToArray());

			processingTableIndex++;
		}
	}

	/// <summary>
	/// Clears the cached information about server state
	/// </summary>
	public void ClearCaches()
	{
		// Clears both static caches shared by every adapter instance, not only this one's fields.
		_CachedReplicaIdServer = null;
		_CachedReplicaIdDatabase = null;
		_CachedReplicaIdTime = DateTime.MinValue;
		_ReplicaId = null;
		// Emptying the pending value means a later restore of a missing replica ID would write
		// Guid.Empty.
		_PendingReplicaIdValueToUse = Guid.Empty;
		_LastSyncTickCountCachedServer = null;
		_LastSyncTickCountCachedDatabase = null;
		_LastSyncTickCountCachedValue = -1;
		this._LastKnownSchemaVersionValue = -1;
		this._LastKnownLanguageValue = -1;
		this._LastKnownSchemaCheckValue = false;
		this._ReplicaInitialized = null;
		this._GetSchemaVersion = null;
		base.ReloadLocationsManagement();
	}

	/// <summary>
	/// Replaces the data provider used by this adapter
	/// </summary>
	/// <param name="dataProvider">New data provider</param>
	public void SetDatabaseProvider(Warehouse.Data.DataProvider dataProvider)
	{
		// Throws InvalidCastException if the provider is not of the adapter's provider type.
		this.DataProvider = (DataProviderType)dataProvider;
	}
	#endregion

	#region Global constants
	/// <summary>
	/// Key for the provisioning version local or remote configuration entry
	/// </summary>
	private const string ConfigKeyProvisioningVersion = "Sync.ProvisioningVersion";
	/// <summary>
	/// Key for the replica id local or remote configuration entry
	/// </summary>
	private const string ConfigKeyReplicaId = "Sync.ReplicaId";
	/// <summary>
	/// Key for the last sync time local or remote configuration entry
	/// </summary>
	private const string ConfigKeyLastSyncTime = "Sync.LastSyncTime";
	/// <summary>
	/// Key for the last sync tick count local or remote configuration entry
	/// </summary>
	private const string ConfigKeyLastSyncTickCount = "Sync.LastSyncTickCount";
	/// <summary>
	/// Key for the replica initialized local or remote configuration entry
	/// </summary>
	private const string ConfigKeyReplicaInitialized = "Sync.ReplicaInitialized";
	#endregion

	#region Provisioning logic
	/// <summary>
	/// Request provisioning after setting queued schema check / schema version values
	/// </summary>
	/// <param name="requestsSchemaVersion">Schema version to be applied at the end of the provisioning operation</param>
	/// <param name="languageCode">Language to be applied at the end of the provisioning operation</param>
	/// <param name="requestsSchemaCheck">Schema check to be applied at the end of the provisioning operation</param>
	/// <param name="progressCallback">Callback to indicate progress. If no callback is provided, a default one will do nothing</param>
	private void RequestProvisioning(int requestsSchemaVersion, int languageCode, bool requestsSchemaCheck, Action<double> progressCallback)
	{
		// Advance
		if(progressCallback == null)
			progressCallback = (_) => { }; // Do nothing
		progressCallback(5);

		#region Provisioning
		var sqlAdapter = this.CreateProvisioner();
		// The true flag marks this as a reprovisioning run over an already provisioned database.
		sqlAdapter.ApplyMigrations(requestsSchemaCheck, true);

		var tableCount = DatabaseRegistry.TrackedTables.Count;
		var processingTableIndex = 1;
		foreach(var curTable in DatabaseRegistry.TrackedTables)
		{
			// Advance
			progressCallback(5 + processingTableIndex * 95 / tableCount);

			sqlAdapter.CreateChangeTriggers(curTable, requestsSchemaVersion, languageCode, requestsSchemaCheck);

			// Reserved IDs
			if(curTable.ReservedIds != null && curTable.ReservedIds.Length > 0)
			{
				foreach(var curReserved in curTable.ReservedIds)
					this.TrackUpdate(curTable.Table, curTable.IdField, curReserved, curTable.TrackUpdateDataField);
			}

			processingTableIndex++;
		}
		// Global provisioning
		this.StoreProvisionState(requestsSchemaVersion, languageCode, requestsSchemaCheck);
		#endregion
	}
	#endregion

	/// <summary>
	/// Stores synchronization provisioning details to the remote and local databases
	/// </summary>
	/// <param name="requestsSchemaVersion">Schema version for the provisioning being requested</param>
	/// <param name="languageCode">Language code for the provisioning being requested</param>
	/// <param name="requestsSchemaCheck">Indicates whether schema checks should be done at provisioning time</param>
	protected virtual void StoreProvisionState(int requestsSchemaVersion, int languageCode, bool requestsSchemaCheck)
	{
		// Non-positive schema version or language means nothing valid to store, so both databases
		// are left unchanged and the cached values stay as they were.
		if(requestsSchemaVersion <= 0 || languageCode <= 0)
			return;

		var transaction = new DbTransaction(this.DataProvider, System.Data.IsolationLevel.ReadCommitted);
		try
		{
			// Sync version, schema version, language and schema check
			var localProvisioningVersion = String.Format(StringResources.GetString(-1678049774), StringResources.GetString(-1678049381), requestsSchemaVersion, languageCode, requestsSchemaCheck);
			this.DataProvider.SetLocalConfig(ConfigKeyProvisioningVersion, localProvisioningVersion);
			// Always update remote provision
			this.DataProvider.DisableTracking();
			try
			{
				this.DataProvider.SetConfiguration(ConfigKeyProvisioningVersion, DefaultConfigId, localProvisioningVersion);
			}
			finally
			{
				// Re-enabled in finally so an exception from SetConfiguration never leaves
				// tracking off for the rest of the transaction.
				this.DataProvider.EnableTracking();
			}

			transaction.Complete();
		}
		finally
		{
			transaction.Dispose();
		}

		// Store locally updated data
		this._LastKnownSchemaVersionValue = requestsSchemaVersion;
		this._LastKnownLanguageValue = languageCode;
		this._LastKnownSchemaCheckValue = requestsSchemaCheck;
	}

	/// <summary>
	/// Retrieves the provisioning version for the database (local for this replica, or else remote)
	/// </summary>
	/// <param name="requestsSchemaVersion">Schema version stored in the database provisioning version</param>
	/// <param name="languageCode">Language code stored in the database provisioning version</param>
	/// <param name="requestsSchemaCheck">Schema check stored in the database provisioning version</param>
	/// <returns>Version of the provisioning if any was applied</returns>
	private Version DatabaseProvisioningVersion(out int requestsSchemaVersion, out int languageCode, out bool requestsSchemaCheck)
	{
		requestsSchemaVersion = 0;
		languageCode = 0;
		requestsSchemaCheck = false;
		// The local entry wins; the shared remote entry is only read when this replica has none.
		var provisioningVersion = this.DataProvider.GetLocalConfigByKey(ConfigKeyProvisioningVersion) ??
			this.DataProvider.GetConfigurationByKey(ConfigKeyProvisioningVersion, DefaultConfigId);
		if(provisioningVersion == null)
			return null; // No provisioning data
		var provisionArray = provisioningVersion.Split(':');
		// Fewer than three fields makes the entry unusable; the out values may already hold
		// partial results when null is returned.
		if(provisionArray.Length < 3)
			return null;
		Version clientVersion;
		if(!Version.TryParse(provisionArray[0], out clientVersion))
			return null;
		if(!int.TryParse(provisionArray[1], out requestsSchemaVersion))
			return null;
		if(!int.TryParse(provisionArray[2], out languageCode))
			return null;
		// The fourth field is optional and an unparsable value leaves the schema check false.
		if(provisionArray.Length > 3)
			bool.TryParse(provisionArray[3], out requestsSchemaCheck);
		return clientVersion;
	}

	/// <summary>
	/// Updates replica reference data for the cache
	/// </summary>
	/// <param name="replicaId">New value for the replica ID</param>
	public void SetReplicaId(Guid replicaId)
	{
		var transaction = new DbTransaction(this.DataProvider, System.Data.IsolationLevel.ReadCommitted);
		try
		{
			// Set local data
			this.DataProvider.SetLocalConfig(ConfigKeyReplicaId, replicaId.ToString());
			// Set remote configuration, no matter whether it existed or not (not synced yet)
			this.DataProvider.DisableTracking();
			try
			{
				this.DataProvider.SetConfiguration(ConfigKeyReplicaId, DefaultConfigId, replicaId.ToString());
				// Cache management
				_ReplicaId = replicaId;
				_PendingReplicaIdValueToUse = replicaId;
				_CachedReplicaIdServer = this.DataProvider.Server;
				_CachedReplicaIdDatabase = this.DataProvider.Database;
				// Starts a fresh 60 second validity window for GetReplicaId.
				_CachedReplicaIdTime = DateTime.Now;
			}
			finally
			{
				this.DataProvider.EnableTracking();
			}

			// Update report date reference
			this.DataProvider.ExecuteNonQuery("UPDATE Report_Dates SET ReplicaID = @ReplicaID", new DbParam("ReplicaID", replicaId.ToString()));

			transaction.Complete();
		}
		finally
		{
			transaction.Dispose();
		}
		// Refresh the date report id pool ranges
		BusinessDomain.InitializeDateAccessExtenders();
	}

	/// <summary>
	/// Returns the replica ID stored for this database
	/// </summary>
	/// <returns>Null if no replica ID is stored in the database (because it was never synchronized, for example)</returns>
	public override Guid? GetReplicaId(bool throwOnTransientError = false)
	{
		// Check for an empty database first, in which case replica ID will not be available
		if(String.IsNullOrWhiteSpace(this.DataProvider.Database))
			return null;

		// If we've got a cache and it is still valid for the same database, return the cache replica ID
		if(this.DataProvider.Server == _CachedReplicaIdServer && this.DataProvider.Database == _CachedReplicaIdDatabase && _CachedReplicaIdTime.AddSeconds(_ReplicaIdCacheTimeout) > DateTime.Now)
			return _ReplicaId;

		#region Remote reading
		// Replica ID
		string temp;
		try
		{
			temp = this.DataProvider.GetLocalConfigByKey(ConfigKeyReplicaId) ?? this.DataProvider.GetConfigurationByKey(ConfigKeyReplicaId, DefaultConfigId);
		}
		catch(DbConnectionLostException) when(!throwOnTransientError)
		{
			return null;
		}

		// Always clear current cached value
		_ReplicaId = null;
		_CachedReplicaIdServer = this.DataProvider.Server;
		_CachedReplicaIdDatabase = this.DataProvider.Database;
		_CachedReplicaIdTime = DateTime.Now;
		// No replica ID stored yet
		if(temp == null)
			return null;
		// Parse guid
		Guid tempGuid;
		// An unparsable stored value is treated as no replica ID.
		if(!Guid.TryParse(temp, out tempGuid))
			return null;
		_ReplicaId = tempGuid;
		// Remembered so _MarkEntityTablesChanged can restore the ID if an incoming configuration
		// change removes it.
		_PendingReplicaIdValueToUse = tempGuid;
		return tempGuid;
		#endregion
	}

	/// <summary>
	/// Gets the id of the last change that needs to be received by this replica
	/// </summary>
	public long GetCurrentTickCount()
	{
		// Pending operations are checked first so HasPendingRequests reflects them.
		CheckForPendingOperations();
		// In case requests are pending, return a fake value so as not to make the repository think sync is complete
		return this.HasPendingRequests ? 1 : this.DataProvider.ExecuteScalar<long>(StringResources.GetString(-1678049931));
	}

	/// <summary>
	/// Gets the id of the last sync that this replica was able to receive. If not set previously, -1 is returned
	/// </summary>
	public long GetLastSyncTickCount()
	{
		// The cached value is discarded when the provider now points at another server or
		// database; it is never returned directly, the shared entry is always read.
		if(_LastSyncTickCountCachedValue > 0)
		{
			if(this.DataProvider.Server != _LastSyncTickCountCachedServer || this.DataProvider.Database != _LastSyncTickCountCachedDatabase)
				_LastSyncTickCountCachedValue = -1;
		}
		// Configured value is shared between replicas
		var strResult = this.DataProvider.GetConfigurationByKey(ConfigKeyLastSyncTickCount, DefaultConfigId);
		long result;
		// An empty or non-numeric shared value falls back to the local entry.
		if(string.IsNullOrWhiteSpace(strResult) || !long.TryParse(strResult, out result))
		{
			// Older versions stored the sync count only in the local configuration
			strResult = this.DataProvider.GetLocalConfigByKey(ConfigKeyLastSyncTickCount);
			if(strResult != null && long.TryParse(strResult, out result))
			{
				// Copies a locally stored count into the shared configuration; this recurses into
				// SetLastSyncTickCount, which reads the value back again.
				SetLastSyncTickCount(result);
				return result;
			}
			// -1 means no count was ever stored anywhere.
			return -1;
		}
		// Cache and return the saved value
		_LastSyncTickCountCachedValue = result;
		_LastSyncTickCountCachedServer = this.DataProvider.Server;
		_LastSyncTickCountCachedDatabase = this.DataProvider.Database;
		return _LastSyncTickCountCachedValue;
	}
	public void SetLastSyncTickCount(long value)
	{
		if(_LastSyncTickCountCachedValue > 0)
		{
			if(this.DataProvider.Server != _LastSyncTickCountCachedServer || this.DataProvider.Database != _LastSyncTickCountCachedDatabase)
				_LastSyncTickCountCachedValue = -1;
		}
		var transaction = new DbTransaction(this.DataProvider, System.Data.IsolationLevel.ReadCommitted);
		try
		{
			// Make sure the local configuration table has the expected structure
			this.EnsureConfigTablesExist();
			// Set in this local replica just in case, though all commands work with global configuration
			this.DataProvider.SetLocalConfig(ConfigKeyLastSyncTickCount, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			// Always update remote provision
			this.DataProvider.DisableTracking();
			try
			{
				this.DataProvider.SetConfiguration(ConfigKeyLastSyncTickCount, DefaultConfigId, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
			}
			finally
			{
				this.DataProvider.EnableTracking();
			}
			// Assume the replica is initialized as it will have its ID right after providing a non-zero sync count
			this.SetReplicaInitialized(true);

			transaction.Complete();
		}
		finally
		{
			transaction.Dispose();
		}

		// Once the update has been committed, check that the value was really stored
		//  and, if not, store it again in another transaction block
		if(this.GetLastSyncTickCount() != value)
		{
			var transactionInner = new DbTransaction(this.DataProvider, System.Data.IsolationLevel.ReadCommitted);
			try
			{
				// Make sure the local configuration table has the expected structure
				this.EnsureConfigTablesExist();
				// Set locally
				this.DataProvider.SetLocalConfig(ConfigKeyLastSyncTickCount, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
				// Always update remote provision
				this.DataProvider.DisableTracking();
				try
				{
					this.DataProvider.SetConfiguration(ConfigKeyLastSyncTickCount, DefaultConfigId, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
				}
				finally
				{
					this.DataProvider.EnableTracking();
				}

				transactionInner.Complete();
			}
			finally
			{
				transactionInner.Dispose();
			}
			// Save locally updated data
			_LastSyncTickCountCachedValue = value;
			_LastSyncTickCountCachedServer = this.DataProvider.Server;
			_LastSyncTickCountCachedDatabase = this.DataProvider.Database;
		}
	}

	/// <summary>
	/// Gets the schema version of the database, to be checked vs. the application's version
	/// </summary>
	public string GetSchemaVersion()
	{
		// Computed once per adapter instance; ClearCaches resets it. The format uses four
		// placeholders, so the database version argument does not appear in the result.
		return this._GetSchemaVersion ??
			(this._GetSchemaVersion = String.Format("{0}/{1}/{2}/{3}", this.DataProvider.GetSchemaVersion(1), StringResources.GetString(-1678049987), PlatformHelper.Platform, PlatformHelper.PlatformVersionString, this.DataProvider.GetDatabaseVersion())
		);
	}

	/// <summary>
	/// Makes sure the local configuration table has the expected structure, adjusting it when the check fails
	/// </summary>
	private void EnsureConfigTablesExist()
	{
		// A null or true flag tries the check statement; once it fails, later calls go straight to
		// the adjustment statement.
		if(_LocalConfigStructureVerified != false)
		{
			try
			{
				this.DataProvider.ExecuteNonQuery(StringResources.GetString(-1678050003));
				_LocalConfigStructureVerified = true;
				return;
			}
			catch
			{
				// Failure of the check switches to the adjusting statement below, whose own errors
				// are ignored.
				_LocalConfigStructureVerified = false;
			}
		}

		try
		{
			this.DataProvider.ExecuteNonQuery(StringResources.GetString(-1678049800));
		}
		catch{}
	}

	/// <summary>
	/// Retrieves all the locations for management
	/// </summary>
	public override IEnumerable<KeyValuePair<long, string>> GetAllLocationsManagement()
	{
		var result = new List<KeyValuePair<long, string>>();
		// Only locations without a managing replica are listed, with External first, Unknown
		// second and the rest after.
		using(var reader = this.DataProvider.ExecuteReader("SELECT ID, Name FROM Locations WHERE ManagedByReplicaID IS NULL ORDER BY CASE WHEN Name = 'External' THEN 0 WHEN Name = 'Unknown' THEN 1 ELSE 2 END"))
		{
			while(reader.Read())
				result.Add(new KeyValuePair<long, string>(Convert.ToInt64(reader.GetValue(0)), Convert.ToString(reader.GetValue(1))));
		}
		return result;
	}

	/// <summary>
	/// Retrieves the management replica ID for a location
	/// </summary>
	/// <param name="locationId">Target location</param>
	/// <returns>Null if no managing replica is assigned</returns>
	public Guid? GetManagingReplicaForLocation(long locationId)
	{
		var temp = this.DataProvider.ExecuteScalar("SELECT ManagedByReplicaID FROM Locations WHERE ID = @ID", new DbParam("ID", locationId));
		// A NULL column may come back as DBNull rather than null, which then fails Guid parsing
		// and also yields null.
		if(temp == null)
			return null;
		Guid found;
		if(Guid.TryParse(temp.ToString(), out found))
			return found;
		return null;
	}

	/// <summary>
	/// Changes the managing replica for a location
	/// </summary>
	/// <param name="locationId">Location to be updated</param>
	/// <param name="replicaId">New managing replica for the location</param>
	public override void SetManagingReplicaForLocation(long locationId, Guid replicaId)
	{
		// Assigning a new managing replica also clears RANCID on the row.
		this.DataProvider.ExecuteNonQuery("UPDATE Locations SET ManagedByReplicaID = @ReplicaID, RANCID = NULL WHERE ID = @ID", new DbParam("ReplicaID", replicaId.ToString()), new DbParam("ID", locationId));
	}

	/// <summary>
	/// Determines if the local replica should handle lot numbers and expirations or not
	/// </summary>
	public override bool GetUsesLots()
	{
		var itemsManagementType = BusinessDomain.AppConfiguration.ItemsManagementType;
		// Average price modes and quick average price do not use lots; every other mode does.
		switch(itemsManagementType)
		{
			case ItemsManagementType.AveragePrice:
			case ItemsManagementType.RealTimeAveragePrice:
				return false;
		}
		return itemsManagementType != ItemsManagementType.QuickAveragePrice;
	}

	#region Synchronization process on the server
	/// <summary>
	/// Retrieves a chunk of changes from the change log tables
	/// </summary>
	/// <param name="currentTickCount">Tickcount at which to retrieve the changes</param>
	/// <param name="maxChanges">How many changes to retrieve at most in this step</param>
	public ChangeSet GetChangeSet(Int64 currentTickCount, int maxChanges)
	{
		// Pending operations are committed first so they appear in the change log read below.
		this.CommitPendingOperations();
		return new ChangeSet(_GetChangeLogRows(currentTickCount, maxChanges));
	}

	/// <summary>
	/// Reads a list of change log table rows from a change set tick count
	/// </summary>
	/// <param name="currentTickCount">Base change set tick count</param>
	/// <param name="maxChanges">How many changes to retrieve at most in this step</param>
	private List<SQLChangeItem> _GetChangeLogRows(long currentTickCount, int maxChanges)
	{
		// The row limit is written into the query text in invariant culture; the tick count goes
		// in as a parameter.
		return this.DataProvider.ExecuteList<SQLChangeItem>(
			String.Format(StringResources.GetString(-1678050078), maxChanges.ToString(System.Globalization.CultureInfo.InvariantCulture)),
			new DbParam("TickCount", currentTickCount)
		);
	}

	/// <summary>
	/// Retrieves the full entity data of the change items
	/// </summary>
	public EntitySet GetEntities(IList<ChangeItem> items)
	{
		// Entity analysis and processing
		var entityCache = new Dictionary<string, EntityItem>();
		// Deleted rows have nothing to read, so only inserts and updates are fetched by table.
		var changeKeyValues = items.Where((_) => _.ChangeType != ChangeType.Delete).GroupBy((_) => _.Table);
		foreach(var curTableGroup in changeKeyValues)
		{
			// Get the descriptor of the target table
			var tableDescriptor = DatabaseRegistry.TrackedTables[curTableGroup.Key] ?? DatabaseRegistry.SystemTables[curTableGroup.Key];
			// Changes for tables in neither registry are dropped from the result, as no entity is
			// cached for them.
			if(tableDescriptor == null)
				continue; // Skip this table, it is not known
			var foreignIdQueryParams = curTableGroup.Select((curValue, i) => new DbParam("ID" + i, curValue.IdValue)).ToList();
			if(this.DataProvider.MaxParams != null)
			{
				// When the provider limits parameters, IDs are read in pages of MaxParams; for
				// 2500 IDs and a limit of 1000, pages of 1000, 1000 and 500.
				for(var page = 0; ; )
				{
					var pageQueryParams = foreignIdQueryParams.Skip(page).Take(this.DataProvider.MaxParams.Value).ToList();
					if(pageQueryParams.Count <= 0)
						break; // Done
					// Get all the entities of this table, ready to zip into the result
					_FillEntityCacheReader(tableDescriptor, pageQueryParams, entityCache);
					page += pageQueryParams.Count;
				}
			}
			else
			{
				// Get all the entities of this table, ready to zip into the result
				_FillEntityCacheReader(tableDescriptor, foreignIdQueryParams, entityCache);
			}
		}

		// Build change set, using cache for data
		var result = new EntitySet();
		var changesWithInvalidEntities = new List<EntityItem>();
		// Output keeps the order of the input items; a non-deleted item whose row no longer exists
		// is left out.
		foreach(var curChangeKeyValue in items)
		{
			if(curChangeKeyValue.ChangeType == ChangeType.Delete)
				result.Entities.Add(new EntityItem(curChangeKeyValue));
			else if(entityCache.TryGetValue(curChangeKeyValue.Table + "." + curChangeKeyValue.IdValue, out var cachedValue))
			{
				// Add change type coming from log
				cachedValue.ChangeType = curChangeKeyValue.ChangeType;
				// Normalized values are written back and the flag cleared so the item is not sent
				// as invalid.
				if(cachedValue.Invalid)
				{
					// Values were normalized and have to be written back
					changesWithInvalidEntities.Add(cachedValue);
					cachedValue.Invalid = false;
				}
				result.Entities.Add(cachedValue);
			}
		}
		// Store the normalized values of the entities
		_NormalizeInvalidDataValues(changesWithInvalidEntities);

		// Done
		return result;
	}

	/// <summary>
	/// Retrieves rows from a given table, filling a cache for entities keyed by table name and object ID
	/// </summary>
	/// <param name="tableDescriptor">Origination table for the data</param>
	/// <param name="pageQueryParams">ID parameters of the rows to read</param>
	/// <param name="entityCache">Cache to fill when data is retrieved</param>
	private void _FillEntityCacheReader(TableDescriptor tableDescriptor, List<DbParam> pageQueryParams, Dictionary<string, EntityItem> entityCache)
	{
		// Parameters that can be written inline are not passed to the query
		var queryParams = new List<DbParam>();
		var idList = new System.Text.StringBuilder();
		string paramText = null;
		// Values the provider can inline go straight into the ID list; the rest stay as query
		// parameters. paramText is reused across iterations and filled by the provider.
		foreach(var curParam in pageQueryParams)
		{
			if(!this.DataProvider.TryGetInlinedParameter(curParam, ref paramText))
				queryParams.Add(curParam);
			if(idList.Length > 0)
				idList.Append(',');
			idList.Append(paramText);
		}
		using(var curEntityReader = this.DataProvider.ExecuteReader(String.Format(StringResources.GetString(-1678050172), tableDescriptor.Table, tableDescriptor.IdField, idList), queryParams.ToArray()))
		{
			while(curEntityReader.Read())
			{
				var entityResultItem = new EntityItem(curEntityReader, tableDescriptor.Table) { IdField = tableDescriptor.IdField };
				entityResultItem.FixValuesBeforeSerialization(null);
				// Add throws on a duplicate key, so the same ID listed twice for a table fails the
				// whole read.
				entityCache.Add((entityResultItem.Table + "." + entityResultItem.IdValue), entityResultItem);
			}
		}
	}

	/// <summary>
	/// Retrieves all the entities, table by table, in pages
	/// </summary>
	/// <param name="cursor">Cursor to track here where we are at the point of retrieving batches into the client</param>
	/// <param name="perPage">Number of entity items per page to be retrieved</param>
	/// <param name="progressValue">Value of the progress so far</param>
	public EntitySet GetAllEntities(EnumerationCursor cursor, int perPage, double progressValue)
	{
		// Set the table being worked with for the first call, understood as no current table
		if(String.IsNullOrEmpty(cursor.CurrentTable))
			cursor.CurrentTable = DatabaseRegistry.TrackedTables.First().Table;

		var result = new EntitySet();
		// Keeps reading tables until the page is full or no table is left, so one page can span
		// several tables.
		while(result.Entities.Count < perPage)
		{
			var descriptor = DatabaseRegistry.TrackedTables[cursor.CurrentTable];
			var isSystemOriented = false;
			// Is this a system table?
			if(descriptor == null)
			{
				descriptor = DatabaseRegistry.SystemTables[cursor.CurrentTable];
				isSystemOriented = true;
			}
			if(descriptor == null)
				break; // No more tables applicable

			// Rows are read in ascending ID order after the cursor ID; the LIMIT asks only for the
			// room left in the page.
			var dataQuery = "SELECT * FROM " + cursor.CurrentTable + (String.IsNullOrEmpty(cursor.CurrentId) ? String.Empty : " WHERE " + descriptor.IdField + " > @ID") +
				" ORDER BY " + descriptor.IdField + " ASC LIMIT " + (perPage - result.Entities.Count).ToString();

			// Query the data, case for table being worked with and ID value after which (exclusive) will be read
			var dataParams = new List<DbParam>();
			if(!String.IsNullOrEmpty(cursor.CurrentId))
				dataParams.Add(new DbParam("ID", cursor.CurrentId));
			var invalidResult = new List<EntityItem>();
			var tableFollows = false;
			string lastId = null;
			using(var dataTable = this.DataProvider.ExecuteReader(dataQuery, dataParams.ToArray()))
			{
				while(dataTable.Read())
				{
					// Create entity and enqueue for sending
					var entityItem = new EntityItem(dataTable, cursor.CurrentTable) { IdField = descriptor.IdField, ChangeType = ChangeType.Insert };
					lastId = entityItem.IdValue;
					// Rows of the default configuration are skipped but still move lastId, and
					// mark that the table has more to read.
					if(!_ValidateEntityValuesBeforeSerialization(entityItem))
					{
						tableFollows = true;
						continue;
					}
					if(entityItem.Invalid)
					{
						// Values were normalized and have to be written back
						invalidResult.Add(entityItem);
						entityItem.Invalid = false;
					}
					entityItem.FixValuesBeforeSerialization(null);
					result.Entities.Add(entityItem);
				}
			}
			// Store the normalized values of the entities
			_NormalizeInvalidDataValues(invalidResult);
			// A full page stops here, so the cursor below resumes after the last returned ID in
			// the same table.
			if(result.Entities.Count >= perPage)
				break;
			if(tableFollows)
			{
				// Retrieve on the same table on the next iteration
				cursor.CurrentId = lastId;
			}
			else
			{
				// Find next table belonging to the same domain
				var startLooking = false;
				// The next table is searched only within the same registry, tracked or system, as
				// the current one.
				foreach(var curTable in isSystemOriented ? DatabaseRegistry.SystemTables : DatabaseRegistry.TrackedTables)
				{
					// No more unprocessed tables
					if(startLooking)
					{
						// System tables missing from the local database are skipped.
						if(isSystemOriented && this.DataProvider.GetAllTables(null).All((_) => !String.Equals(_, curTable.Table, StringComparison.CurrentCultureIgnoreCase)))
							continue; // Not available
						cursor.CurrentTable = curTable.Table;
						cursor.CurrentId = null;
						break;
					}
					// When found, start looking for the next table, if any
					if(curTable.Table == cursor.CurrentTable)
					{
						startLooking = true;
						// Cleared so that, with no later table, the outer loop and the finishing
						// step see the end.
						cursor.CurrentTable = null;
					}
				}
			}
			// No more changes to be processed
			if(cursor.CurrentTable == null)
				break;
		}

		// No more tables to go through
		if(cursor.CurrentTable == null)
		{
			cursor.CurrentId = null;
			cursor.Finished = true;
		}
		else
			cursor.CurrentId = result.Entities.Last().IdValue;
		result.Cursor = cursor;
		return result;
	}

	/// <summary>
	/// Writes the normalized values of entities back to the database
	/// </summary>
	/// <param name="entityList">List of entities whose values were normalized</param>
	private void _NormalizeInvalidDataValues(List<EntityItem> entityList)
	{
		foreach(var curEntity in entityList)
		{
			var queryParams = new List<DbParam>();
			// UPDATE IGNORE with the ID left out of the assignments; the ID still goes in as a
			// parameter for the WHERE clause.
			this.DataProvider.ExecuteNonQuery("UPDATE IGNORE " + curEntity.Table + " SET " + this._GetQueryDetailsForEntityItem(curEntity, queryParams, true) + " WHERE " + curEntity.IdField + " = @ID", queryParams.ToArray());
		}
	}
	#endregion

	#region Synchronization process on the client
	/// <summary>
	/// Excludes rows of the default configuration from being sent
	/// </summary>
	/// <param name="entityItem">Entity to be checked</param>
	private static bool _ValidateEntityValuesBeforeSerialization(EntityItem entityItem)
	{
		if(entityItem.Table == StringResources.GetString(-1678050324) || entityItem.Table == StringResources.GetString(-1678049349) || entityItem.Table == StringResources.GetString(-1678050344))
		{
			// The -100 ID matches DefaultConfigId, the row holding shared configuration, which is
			// never sent as an entity.
			if(entityItem.Values.TryGetValue(StringResources.GetString(-1678050359), out var idObject) && Convert.ToInt64((idObject)) == -100)
				return false;
		}
		return true;
	}

	/// <summary>
	/// Saves entities received from the server, either right away or as an asynchronous command
	/// </summary>
	/// <param name="runAsync">Indicates whether saving is started as an asynchronous command</param>
	public void SaveEntities(IList<EntityItem> items, bool keepChanges, bool doPostProcessing, double progressValue, bool runAsync)
	{
		if(runAsync)
		{
			// In async mode the caller returns before anything is saved; errors surface only
			// inside the async command.
			DataHelper.AsyncDataHelper.StartAsyncCommand(() => this.SaveEntitiesInternal(items, keepChanges, doPostProcessing));
			return;
		}
		// Waits without limit for any running async save so two saves never overlap.
		DataHelper.AsyncDataHelper.WaitAsyncCommandFinished(-1);
		this.SaveEntitiesInternal(items, keepChanges, doPostProcessing);
	}
	/// <summary>
	/// Method that actually does the job of saving entities
	/// </summary>
	private void SaveEntitiesInternal(IList<EntityItem> items, bool keepChanges, bool doPostProcessing)
	{
		// Whether lots are in use, evaluated on demand
		bool? usesLots = null;
		// For tracking changes in relevant tables
		EntityItem lastSavedEntity = null;
		var transaction = new DbTransaction(this.DataProvider, System.Data.IsolationLevel.ReadCommitted);
		try
		{
			try
			{
				// Disable tracking on the current replica as the change log data is already
				//  replicated from the server
				if(keepChanges)
					this.DataProvider.EnableTracking();
				else
					this.DataProvider.DisableTracking();

				// IDs already stored in the database, per table
				var allIdFieldsByTable = new Dictionary<string, HashSet<string>>();
				// Existing IDs are loaded per table first, so each item is sent to UPDATE or
				// INSERT without a query per row.
				foreach(var curTableGroup in items.GroupBy((_) => _.Table))
				{
					// Only registered tables are queried
					if((DatabaseRegistry.TrackedTables[curTableGroup.Key] ?? DatabaseRegistry.SystemTables[curTableGroup.Key]) == null)
						continue;
					var queryParams = new List<DbParam>();
					var paramCount = 0;
					string idField = null;
					foreach(var curItem in curTableGroup)
					{
						// Every column of the entity has to exist in the local table
						this._CheckEntityColumns(curItem);
						queryParams.Add(new DbParam("ID" + paramCount++, curItem.IdValue));
						idField = curItem.IdField;
					}
					var pageSize = this.DataProvider.MaxParams;
					List<object> storedItems;
					if(pageSize != null)
					{
						storedItems = new List<object>();
						for(var currentPage = 0; ; )
						{
							var pageParams = queryParams.Skip(currentPage).Take(pageSize.Value).ToArray();
							if(pageParams.Length == 0)
								break;
							// Paged the same way as GetEntities when the provider limits
							// parameters.
							storedItems.AddRange(this.DataProvider.ExecuteList<object>("SELECT " + curTableGroup.Key + "." + idField + " FROM " + curTableGroup.Key + " WHERE " + curTableGroup.Key + "." + idField +
									" IN (" + String.Join(", ", pageParams.Select((_) => "@" + _.ParameterName)) + ")", pageParams));
							currentPage += pageParams.Length;
						}
					}
					else
						storedItems = this.DataProvider.ExecuteList<object>("SELECT " + curTableGroup.Key + "." + idField + " FROM " + curTableGroup.Key + " WHERE " + curTableGroup.Key + "." + idField + " IN (" + String.Join(", ", queryParams.Select((_) => "@" + _.ParameterName)) + ")", queryParams.ToArray());
					allIdFieldsByTable[curTableGroup.Key] = new HashSet<string>(storedItems.Select((_) => _.ToString()));
				}

				// Execute a query for each of the items
				var pendingInserts = new List<BulkInsertGroup>();
				var pendingInsertKeys = new HashSet<string>();
				foreach(var curItem in items)
				{
					var tableDescriptor = DatabaseRegistry.TrackedTables[curItem.Table] ?? DatabaseRegistry.SystemTables[curItem.Table];
					if(tableDescriptor == null)
						continue;
					var foreignIdParameter = new DbParam("ID", curItem.IdValue);
					if(curItem.ChangeType == ChangeType.Delete)
					{
						// Operations need extra handling before deletion
						if(curItem.Table == StringResources.GetString(-1678049349))
							base.BeforeOperationDelete(curItem, ref usesLots, keepChanges, this.DataProvider);
						// Perform the actual deletion
						this.DataProvider.ExecuteNonQuery("DELETE FROM " + curItem.Table + " WHERE " + curItem.IdField + " = @ID", foreignIdParameter);
					}
					else
					{
						// Adjust values after transfer
						this.PrepareEntity(curItem);
						// Create query to execute, including binding and normalizing values
						var queryParams = new List<DbParam>();
						// Rows found in the database are updated, everything else is queued for
						// bulk insert.
						if(allIdFieldsByTable[curItem.Table].Contains(curItem.IdValue))
						{
							var itemCreditAccountID = -1L;
							if(curItem.Table == StringResources.GetString(-1678049349))
								itemCreditAccountID = this.DataProvider.ExecuteScalar<long>(StringResources.GetString(-1678050749), foreignIdParameter);

							// Update existing table data
							var customIdGeneration = tableDescriptor.CustomIdGeneration;
							// Custom ID tables keep the ID in the assignments; others never
							// rewrite their ID.
							this.DataProvider.ExecuteNonQuery("UPDATE IGNORE " + curItem.Table + " SET " + this._GetQueryDetailsForEntityItem(curItem, queryParams, !customIdGeneration) + " WHERE " + curItem.IdField + " = @ID",
								queryParams.ToArray());

							// Actions that need triggering after executing the statements
							if(curItem.Table == StringResources.GetString(-1678050798) && curItem.ChangeType == ChangeType.Update)
								base.AfterStoreUpdate(curItem, keepChanges, this.DataProvider);
							else if(curItem.Table == StringResources.GetString(-1678049349))
								base.AfterOperationInsertOrUpdate(curItem, ref usesLots, keepChanges, itemCreditAccountID, this.DataProvider);
							else if(curItem.Table == StringResources.GetString(-1678050810) && curItem.ChangeType == ChangeType.Insert)
								base.AfterInternalLogInsert(curItem);
						}
						else
						{
							// Fix values first
							if(curItem.Table == StringResources.GetString(-1678050798))
								this._FixConfigurationValuesBeforeUpdate(curItem);
							// Skip rows already queued for insertion
							if(pendingInsertKeys.Contains(curItem.Table + "." + curItem.IdValue))
								continue;
							// The insert column list is the grouping key, so rows with the same
							// value columns share one bulk insert.
							var insertFields = this._GetQueryDetailsForEntityItemInsert(curItem, queryParams, false);
							// Group rows with the same columns for a bulk insert
							var resultItem = pendingInserts.FirstOrDefault((_) => _.Value1 == curItem.Table && _.Value2 == insertFields);
							if(resultItem == null)
							{
								resultItem = new BulkInsertGroup() { Value1 = curItem.Table, Value2 = insertFields, Value3 = new List<List<DbParam>>(), Value4 = new List<EntityItem>() };
								pendingInserts.Add(resultItem);
							}
							resultItem.Value3.Add(queryParams);
							resultItem.Value4.Add(curItem);
							pendingInsertKeys.Add(curItem.Table + "." + curItem.IdValue);
						}
					}
					lastSavedEntity = curItem;
				}
				// Bulk insert the new rows
				if(pendingInserts.Count > 0)
				{
					// Bulk inserts run between the enter and AfterBulkInsert statements.
					this.EnterCriticalSection_Inserts_And_Updates_Execution_Disabling_Triggers();
					foreach(var curUpdateDescriptor in pendingInserts)
					{
						var table = curUpdateDescriptor.Value1;
						var tableDescriptor = DatabaseRegistry.TrackedTables[table] ?? DatabaseRegistry.SystemTables[table];
						// Explicit ID insertion is enabled only for tables with database-generated
						// IDs.
						if(!tableDescriptor.CustomIdGeneration)
							this.DataProvider.EnableIdInsert(table);
						this.DataProvider.BulkInsert(table, curUpdateDescriptor.Value2, curUpdateDescriptor.Value3, string.Empty);
						if(!tableDescriptor.CustomIdGeneration)
							this.DataProvider.DisableIdInsert(table);
					}
					this.AfterBulkInsert();
				}

				// Post-processing items
				if(doPostProcessing)
				{
					foreach(var curItem in items)
					{
						if(curItem.Table == StringResources.GetString(-1678050568))
							_UpdateDataAccessRootItemColumnValue(new DbParam("ID", curItem.IdValue), curItem.ChangeType, ref usesLots);
						else if(curItem.Table == StringResources.GetString(-1678056596))
							_UpdateConfigurationItemCachedValue(new DbParam("ID", curItem.IdValue), curItem.ChangeType, ref usesLots);
					}
				}

				// Post-processing of inserted operations and internal log entries
				foreach(var curInsertGroup in pendingInserts)
				{
					if(curInsertGroup.Value1 == StringResources.GetString(-1678049349))
					{
						foreach(var curEntity in curInsertGroup.Value4)
							base.AfterOperationInsertOrUpdate(curEntity, ref usesLots, keepChanges, -1, this.DataProvider);
					}
					else if(curInsertGroup.Value1 == StringResources.GetString(-1678050810))
					{
						foreach(var curEntity in curInsertGroup.Value4)
							base.AfterInternalLogInsert(curEntity);
					}
				}
				// Caches are cleared before the commit; a later failure still leaves them cleared.
				this._MarkEntityTablesChanged(items);

				// Set replica initialized status
				if(lastSavedEntity != null)
				{
					var tableDescriptor = DatabaseRegistry.TrackedTables[lastSavedEntity.Table] ?? DatabaseRegistry.SystemTables[lastSavedEntity.Table];
					// If transactions against this table are considered to initialize a replica, then do initialize
					if(!tableDescriptor.IsMandatory && !this.GetReplicaInitialized())
						this.SetReplicaInitialized(true);
				}

				// Done!
				transaction.Complete();
			}
			finally
			{
				// Tracking is always re-enabled, even when keepChanges had left it on or an error
				// was thrown.
				this.DataProvider.EnableTracking();
			}
		}
		finally
		{
			transaction.Dispose();
		}
	}

	/// <summary>
	/// Reads the column names of a local table, reusing the names read before unless a refresh is requested
	/// </summary>
	/// <param name="table">Registered table to read the columns of</param>
	/// <param name="refresh">Indicates whether the column names are read again from the database</param>
	private HashSet<string> _GetTableColumns(string table, bool refresh)
	{
		HashSet<string> columns;
		// Column names are cached per table without case; a refresh reads them again after a
		// schema change.
		if(!refresh && this._TableColumnsCache.TryGetValue(table, out columns))
			return columns;
		columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		// The always-false filter returns no rows but still exposes the column names.
		using(var reader = this.DataProvider.ExecuteReader("SELECT * FROM " + table + " WHERE 1 = 0"))
		{
			if(reader != null)
			{
				for(var i = 0; i < reader.FieldCount; i++)
					columns.Add(reader.GetName(i));
			}
		}
		this._TableColumnsCache[table] = columns;
		return columns;
	}

	/// <summary>
	/// Makes sure the ID field and all value names of an entity are columns of its local table
	/// </summary>
	/// <param name="entityItem">Entity to be checked</param>
	private void _CheckEntityColumns(EntityItem entityItem)
	{
		var columns = this._GetTableColumns(entityItem.Table, false);
		foreach(var curName in ((Dictionary<string, object>)entityItem.Values).Keys.Concat(new[] { entityItem.IdField }))
		{
			if(curName != null && columns.Contains(curName))
				continue;
			// An unknown name triggers one fresh read before failing, so columns added since
			// caching are accepted.
			columns = this._GetTableColumns(entityItem.Table, true);
			if(curName == null || !columns.Contains(curName))
				throw new ArgumentException("Unknown column '" + curName + "' in table '" + entityItem.Table + "'");
		}
	}

	/// <summary>
	/// Fixes values of an entity after it was received
	/// </summary>
	/// <param name="item">Entity to be fixed</param>
	protected virtual void PrepareEntity(EntityItem item)
	{
		item.FixValuesAfterDeserialization(true, null);
	}

	/// <summary>
	/// Clears caches and raises change notifications for the tables of entities stored in the sync process
	/// </summary>
	/// <param name="entityItems">Entities that were stored or updated in the local replica</param>
	private void _MarkEntityTablesChanged(IList<EntityItem> entityItems)
	{
		foreach(var curTable in entityItems.Select((_) => _.Table).Distinct())
		{
			if(curTable == StringResources.GetString(-1678050324))
			{
				// Configuration changed: restore replica data if it is no longer present
				_ConfigChanged = true;
				// Forces the next GetReplicaId to read the database instead of the cache.
				_CachedReplicaIdTime = DateTime.MinValue;
				var replicaId = GetReplicaId(true);
				if(!replicaId.HasValue)
					SetReplicaId(_PendingReplicaIdValueToUse);
				int schemaVersion;
				int languageCode;
				bool schemaCheck;
				if(DatabaseProvisioningVersion(out schemaVersion, out languageCode, out schemaCheck) == null)
					StoreProvisionState(_LastKnownSchemaVersionValue, _LastKnownLanguageValue, _LastKnownSchemaCheckValue);
				_ReplicaInitialized = null;
				ConfigEntry.SetCollectionHasChanged();
			}
			else if(curTable == StringResources.GetString(-1678049319))
			{
				// Only the changed keys are flagged, besides the whole collection.
				var configKeys = entityItems.Where((_) => _.Table == StringResources.GetString(-1678049319))
					.Select((_) => _.Values.TryGetValue(StringResources.GetString(-1678049334), out var v) && v != null ? v.ToString() : null)
					.Where((_) => _ != null)
					.Distinct();
				CustomConfig.SetCollectionHasChanged();
				foreach(var curKey in configKeys)
				{
					CustomConfig.SetCollectionHasChanged(curKey);
				}
			}
			else if(curTable == StringResources.GetString(-1678050568))
				Item.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050981))
				ItemsGroup.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051019))
				ItemImage.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050819))
				ItemProperty.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050923))
			{
				ItemsTag.Cache.ClearRequest(true);
				ItemsTag.ConnectionCache.ClearRequest(true);
			}
			else if(curTable == StringResources.GetString(-1678050837) || curTable == StringResources.GetString(-1678051227))
				ItemsTag.ConnectionCache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050580))
				LocalizationSet.Cache.Clear(true);
			else if(curTable == StringResources.GetString(-1678056596))
			{
				Location.Cache.ClearRequest(true);
				base.ReloadLocationsManagement();
			}
			else if(curTable == StringResources.GetString(-1678050600))
				LocationImage.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051311))
				LocationsProperty.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050636))
				LocationsGroup.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051033))
			{
				LocationsTag.Cache.ClearRequest(true);
				LocationsTag.ConnectionCache.ClearRequest(true);
			}
			else if(curTable == StringResources.GetString(-1678051319) || curTable == StringResources.GetString(-1678051103))
				LocationsTag.ConnectionCache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678049349))
			{
				// Operation types that were inserted/updated/deleted
				var operationTypes = new HashSet<Warehouse.Data.OperationType>(entityItems.Where((_) => _.Table == StringResources.GetString(-1678049349)).Select((_) =>
				{
					if(_.Values.TryGetValue(StringResources.GetString(-1678049366), out var operationTypeRow))
						return (Warehouse.Data.OperationType)Convert.ToInt32(operationTypeRow);
					// Rows without an operation type field map to -1, which matches none of the
					// cases below.
					return (Warehouse.Data.OperationType)(-1);
				}).Distinct());
				// Operation caches are cleared on another thread; the type set is built first so
				// the lambda works on a fixed copy.
				DataHelper.FireAndForget(() =>
				{
					if(operationTypes.Contains(Warehouse.Data.OperationType.ComplexRecipeConsume) || operationTypes.Contains(Warehouse.Data.OperationType.ComplexRecipeBuild) ||
					   operationTypes.Contains(Warehouse.Data.OperationType.ComplexRecipeConsumeEditing) || operationTypes.Contains(Warehouse.Data.OperationType.ComplexRecipeBuildEditing) ||
					   operationTypes.Contains(Warehouse.Data.OperationType.ComplexRecipeConsumeSynchronized) || operationTypes.Contains(Warehouse.Data.OperationType.ComplexRecipeBuildSynchronized))
						ComplexRecipe.Cache.ClearRequest();
					if(operationTypes.Contains(Warehouse.Data.OperationType.InternalPromoApplication) || operationTypes.Contains(Warehouse.Data.OperationType.InternalPromoApplicationEditing) || operationTypes.Contains(Warehouse.Data.OperationType.InternalPromoApplicationSynchronized))
						PromotionDescription.Cache.ClearRequest(true);
					Warehouse.Business.Operations.Operation.OnExternalChange(operationTypes);
				});
			}
			else if(curTable == StringResources.GetString(-1678080132))
				Partner.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051248))
				PartnerImage.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051112))
				PartnerProperty.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051249))
				PartnersGroup.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050660))
			{
				PartnersTag.Cache.ClearRequest(true);
				PartnersTag.ConnectionCache.ClearRequest(true);
			}
			else if(curTable == StringResources.GetString(-1678080147) || curTable == StringResources.GetString(-1678051149))
				PartnersTag.ConnectionCache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050679))
				PaymentType.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051187))
				PriceRule.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050985))
				User.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051055))
				UserImage.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050879))
				UserProperty.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051069))
				UsersGroup.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050656))
				UserRestriction.SetCollectionHasChanged();
			else if(curTable == StringResources.GetString(-1678050939))
			{
				UsersTag.Cache.ClearRequest(true);
				UsersTag.ConnectionCache.ClearRequest(true);
			}
			else if(curTable == StringResources.GetString(-1678050881) || curTable == StringResources.GetString(-1678051270))
				UsersTag.ConnectionCache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051211))
				VATGroup.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678050950))
				Workstation.Cache.ClearRequest(true);
			else if(curTable == StringResources.GetString(-1678051158))
				WorkstationsGroup.Cache.ClearRequest(true);
		}
	}

	/// <summary>
	/// Executed after the bulk insert of new rows
	/// </summary>
	protected virtual void AfterBulkInsert()
	{
		this.DataProvider.ExecuteNonQuery(StringResources.GetString(-1678080186));
	}

	/// <summary>
	/// Executed before the bulk insert of new rows
	/// </summary>
	protected virtual void EnterCriticalSection_Inserts_And_Updates_Execution_Disabling_Triggers()
	{
		this.DataProvider.ExecuteNonQuery(StringResources.GetString(-1678080221));
	}
	#endregion

	/// <summary>
	/// Resets the tracking field of a row so that it is considered updated
	/// </summary>
	/// <param name="table">Table that contains the synchronization tracking field</param>
	/// <param name="idFieldname">Primary key of the table</param>
	/// <param name="idValue">Value of the primary key</param>
	/// <param name="trackingField">Field that contains the tracking value, the ID field if null</param>
	protected override void TrackUpdate(string table, string idFieldname, string idValue, string trackingField)
	{
		// A null tracking field falls back to the ID field, which is then set to NULL.
		this.DataProvider.ExecuteNonQuery("UPDATE " + table + " SET " + (trackingField ?? idFieldname) + " = NULL WHERE " + idFieldname + " = @ID",
			new DbParam("ID", idValue)
		);
	}

	/// <summary>
	/// Formats column values for an update query
	/// </summary>
	/// <param name="entityItem">Item to get details from about the query</param>
	/// <param name="queryParams">List of parameters to add them to while generating the statement</param>
	/// <param name="removeId">Indicates whether the ID field should be left out of the assignments</param>
	/// <returns>SQL assignments with parameters</returns>
	private string _GetQueryDetailsForEntityItem(EntityItem entityItem, List<DbParam> queryParams, bool removeId = false)
	{
		var paramQueryBuilder = new System.Text.StringBuilder();
		foreach(var curValue in ((Dictionary<string, object>)entityItem.Values))
		{
			// The ID is always added as a parameter, even when left out of the assignments,
			// because the WHERE clause uses @ID.
			queryParams.Add(new DbParam(curValue.Key, curValue.Value));
			// Never update ID once original set
			if(removeId && curValue.Key == entityItem.IdField)
				continue;
			if(paramQueryBuilder.Length > 0)
				paramQueryBuilder.Append(", ");
			paramQueryBuilder.AppendFormat("{0} = @{0}", curValue.Key);
		}
		return paramQueryBuilder.ToString();
	}

	/// <summary>
	/// Formats column values for an insert query
	/// </summary>
	/// <param name="entityItem">Item to get details from about the query</param>
	/// <param name="queryParams">List of parameters to add them to while generating the statement</param>
	/// <param name="removeId">Indicates whether the ID field should be removed from the query to prevent custom-id generation conflicts</param>
	/// <returns>SQL statement with parameters</returns>
	private string _GetQueryDetailsForEntityItemInsert(EntityItem entityItem, List<DbParam> queryParams, bool removeId = false)
	{
		var paramQueryBuilder = new System.Text.StringBuilder();
		foreach(var curValue in ((Dictionary<string, object>)entityItem.Values))
		{
			// The parameter list may be null, in which case only the column text is built.
			queryParams?.Add(new DbParam(curValue.Key, curValue.Value));
			// Avoid including the ID column when using custom ID generation
			if(removeId && curValue.Key == entityItem.IdField)
				continue;
			if(paramQueryBuilder.Length > 0)
				paramQueryBuilder.Append(", ");
			paramQueryBuilder.AppendFormat("@{0}", curValue.Key);
		}
		return paramQueryBuilder.ToString();
	}

	/// <summary>
	/// Sets a missing or empty numeric value to zero before a new row is inserted
	/// </summary>
	private void _FixConfigurationValuesBeforeUpdate(EntityItem entityItem)
	{
		// A missing or null value is set to 0 before a new row is inserted.
		if(!entityItem.Values.TryGetValue(StringResources.GetString(-1678080082), out var value) || value == null)
			entityItem.Values[StringResources.GetString(-1678080082)] = 0d;
	}

	/// <summary>
	/// Keeps the lot data of an item in step when lots are not in use
	/// </summary>
	/// <param name="id">ID of the changed row</param>
	/// <param name="changeType">What happened with the row</param>
	/// <param name="usesLots">Whether lots are in use, evaluated on demand</param>
	private void _UpdateDataAccessRootItemColumnValue(DbParam id, ChangeType changeType, ref bool? usesLots)
	{
		if(usesLots == null)
			usesLots = GetUsesLots();
		// Lot data is kept in step only when lots are not in use; the result is cached in the
		// caller's variable for the batch.
		if(usesLots.Value)
			return;
		if(changeType == ChangeType.Delete)
		{
			this.DataProvider.ExecuteNonQuery(StringResources.GetString(-1678080109), id);
			return;
		}
		this.DataProvider.ExecuteNonQuery(StringResources.GetString(-1678080412), id);
	}

	/// <summary>
	/// Keeps the lot data of a location in step when lots are not in use
	/// </summary>
	/// <param name="id">ID of the changed row</param>
	/// <param name="changeType">What happened with the row</param>
	/// <param name="usesLots">Whether lots are in use, evaluated on demand</param>
	private void _UpdateConfigurationItemCachedValue(DbParam id, ChangeType changeType, ref bool? usesLots)
	{
		if(usesLots == null)
			usesLots = GetUsesLots();
		if(usesLots.Value)
			return;
		if(changeType == ChangeType.Delete)
		{
			this.DataProvider.ExecuteNonQuery(StringResources.GetString(-1678080338), id);
			return;
		}
		this.DataProvider.ExecuteNonQuery(StringResources.GetString(-1678080643), id);
	}

	/// <summary>
	/// Stores whether the replica is initialized, locally and remotely
	/// </summary>
	/// <param name="value">New initialized state</param>
	public void SetReplicaInitialized(bool value)
	{
		// The cached value avoids a write when nothing changes; an unknown (null) cache always
		// writes.
		if(this._ReplicaInitialized == value)
			return;
		var transaction = new DbTransaction(this.DataProvider, System.Data.IsolationLevel.ReadCommitted);
		try
		{
			this.DataProvider.SetLocalConfig(ConfigKeyReplicaInitialized, value ? StringResources.GetString(-1678080600) : StringResources.GetString(-1678080608));
			this.DataProvider.DisableTracking();
			try
			{
				this.DataProvider.SetConfiguration(ConfigKeyReplicaInitialized, DefaultConfigId, value ? StringResources.GetString(-1678080600) : StringResources.GetString(-1678080608));
			}
			finally
			{
				this.DataProvider.EnableTracking();
			}
			transaction.Complete();
		}
		finally
		{
			transaction.Dispose();
		}
		// Cached only after commit, so a failed write leaves the old state.
		this._ReplicaInitialized = value;
	}

	/// <summary>
	/// Gets whether the replica is initialized
	/// </summary>
	public bool GetReplicaInitialized()
	{
		if(!this._ReplicaInitialized.HasValue)
		{
			// Initialized if either the local or the shared entry holds the initialized value.
			this._ReplicaInitialized = this.DataProvider.GetLocalConfigByKey(ConfigKeyReplicaInitialized) == StringResources.GetString(-1678080600) ||
				this.DataProvider.GetConfigurationByKey(ConfigKeyReplicaInitialized, DefaultConfigId) == StringResources.GetString(-1678080600);
			// A replica that already received changes is initialized
			if(this._ReplicaInitialized == false && GetLastSyncTickCount() > 0)
				SetReplicaInitialized(true);
		}
		return this._ReplicaInitialized.GetValueOrDefault();
	}

	/// <summary>
	/// Stores an error message which will be sent back to the remote database when syncing the next time
	/// </summary>
	/// <param name="ex"></param>
	public void SetError(string ex)
	{
		this._LastError = ex;
	}

	/// <summary>
	/// Executes an ad-hoc query and returns the result without any preprocessing
	/// </summary>
	public QueryResult ExecuteQuery(string query)
	{
		var result = new QueryResult();
		using(var resultData = this.DataProvider.ExecuteReader(query))
		{
			if(resultData != null)
			{
				result.RecordsAffected = resultData.RecordsAffected;
				var columnCount = resultData.FieldCount;
				var columnNamesList = new List<string>();
				for(var i = 0; i < columnCount; i++)
					columnNamesList.Add(resultData.GetName(i));
				result.ColumnNames = columnNamesList.ToArray();
				var columnTypesList = new List<string>();
				for(var i = 0; i < columnCount; i++)
					columnTypesList.Add(resultData.GetFieldType(i).FullName);
				result.ColumnTypeNames = columnTypesList.ToArray();
				var rows = new List<object[]>();
				while(resultData.Read())
				{
					var thisRow = new object[columnCount];
					resultData.GetValues(thisRow);
					rows.Add(thisRow);
				}
				result.Data = rows;
			}
		}
		return result;
	}

	/// <summary>
	/// Performs the check sequence to know if software needs an update
	/// </summary>
	/// <param name="updateWaitForMinutes">Time to wait for the update command to be started</param>
	/// <returns>Update information for the software to proceed</returns>
	public CheckForUpdateResult CheckForUpdate(int updateWaitForMinutes)
	{
		var syncUpdateHandler = this._CustomSyncCommandHandlers.FirstOrDefault((_) => _.CommandName == "Software.CheckForUpdate");
		if(syncUpdateHandler == null)
			return new CheckForUpdateResult();
		var arguments = new Dictionary<string, object>() { { "WaitForMinutes", updateWaitForMinutes } };
		syncUpdateHandler.Execute(arguments, (_) => { });
		return new CheckForUpdateResult()
		{
			CommandSupported = true,
			UpdateStarted = (bool)arguments["CheckResult"],
			Version = (string)arguments["NewVersion"],
			ErrorMessage = (string)arguments["ErrorMessage"]
		};
	}

	/// <summary>
	/// Calls Sync command handler to retrieve historical data
	/// </summary>
	public OptimizationResultType RestoreDeletedPeriod()
	{
		// Check for command support
		var syncRetrieveHandler = this._CustomSyncCommandHandlers.FirstOrDefault((_) => _.CommandName == "Software.RetrieveHistoricalDataQ");
		if(syncRetrieveHandler == null)
			return OptimizationResultType.CommandNotSupported;

		// Actually obtain result
		OptimizationResultType result;
		using(var transaction = new DbTransaction(this.DataProvider, System.Data.IsolationLevel.ReadCommitted))
		{
			this.DataProvider.DisableTracking();
			try
			{
				// The handler runs inside one transaction with tracking off, so restored data is
				// not logged as local changes.
				result = (OptimizationResultType)Convert.ToInt32(syncRetrieveHandler.Execute(new Dictionary<string, object>(), (_) => { }));
			}
			finally
			{
				this.DataProvider.EnableTracking();
			}
			// -1- Done!
			transaction.Complete();
		}

		// Done!
		return result;
	}

	/// <summary>
	/// Calls Sync command handler to delete the data of a period
	/// </summary>
	public OptimizationResultType DeletePeriod(Dictionary<string, object> arguments, Action<double> progressCallback)
	{
		var syncDeleteHandler = this._CustomSyncCommandHandlers.FirstOrDefault((_) => _.CommandName == "Software.DeletePeriod");
		if(syncDeleteHandler == null)
			return OptimizationResultType.CommandNotSupported;

		return (OptimizationResultType)Convert.ToInt32(syncDeleteHandler.Execute(arguments, progressCallback));
	}

	/// <summary>
	/// Creates the tables of this kind of database that the migrations do not (after them, at provisioning)
	/// </summary>
	protected virtual void OnCreateTables()
	{
	}

	/// <summary>
	/// Creates the procedures of this kind of database that the sync uses (at provisioning)
	/// </summary>
	protected virtual void CreateDatabaseExtendedLogic()
	{
	}

	/// <summary>
	/// Calls Sync command handler to recalculate costs
	/// </summary>
	public OptimizationResultType CostReCalculate(Dictionary<string, object> arguments, Action<double> progressCallback)
	{
		// Check for command support
		var syncRecalculateHandler = this._CustomSyncCommandHandlers.FirstOrDefault((_) => _.CommandName == "Software.CostReCalculate");
		if(syncRecalculateHandler == null)
			return OptimizationResultType.CommandNotSupported;

		// Actually obtain result
		return (OptimizationResultType)Convert.ToInt32(syncRecalculateHandler.Execute(arguments, progressCallback));
	}

	/// <summary>
	/// Clears old change logs
	/// </summary>
	/// <param name="currentSyncId">Reference tick count</param>
	/// <param name="timeout">Limit for the cleanup, nothing is cleaned when not positive</param>
	/// <returns>Current tick count after the cleanup</returns>
	public long CleanupChanges(long currentSyncId, long timeout)
	{
		if(timeout > 0)
		{
			// Only entries below both limits are deleted, the passed sync ID and the timeout
			// value.
			this.DataProvider.ExecuteNonQuery("delete from change_log where " + ChangeTable.TickCountField + " < @TickCount and " + ChangeTable.TickCountField + " < @CurrentSync",
				new DbParam("TickCount", currentSyncId),
				new DbParam("CurrentSync", timeout)
			);
		}
		// With pending requests 1 is returned so the caller does not treat the log as caught up.
		return this.HasPendingRequests ? 1 : this.GetCurrentTickCount();
	}

	/// <summary>
	/// Removes all data
	/// </summary>
	public void WipeAllData()
	{
		var results = DatabaseRegistry.TrackedTables;
		var commandTimeout = this.DataProvider.CommandTimeout;
		try
		{
			// The long timeout is restored afterwards even if a deletion fails.
			this.DataProvider.CommandTimeout = 40000;
			// Tables are emptied in reverse registry order, one transaction per table, so rows
			// that depend on later tables go first.
			for(var i = results.Count - 1; i >= 0; i--)
			{
				var table = results[i];
				using(var transaction = new DbTransaction(this.DataProvider, System.Data.IsolationLevel.ReadCommitted))
				{
					this.DataProvider.DisableTracking();
					try
					{
						// Reserved IDs survive the wipe; the configuration table gets an extra
						// filter appended.
						this.DataProvider.ExecuteNonQuery("DELETE FROM " + table.Table + (table.ReservedIds != null && table.ReservedIds.Length > 0 ? " WHERE " + table.IdField + " NOT IN(" + String.Join(",", table.ReservedIds) + ")" : String.Empty) +
							(table.Table == StringResources.GetString(-1678050324) ? StringResources.GetString(-1678081168) : String.Empty));
					}
					finally
					{
						this.DataProvider.EnableTracking();
					}
					// -1- Done!
					transaction.Complete();
				}
			}
			// Runs outside any transaction, after all tracked tables are emptied.
			this.DataProvider.ExecuteNonQuery("delete from Feature_Keys where ID>0");
		}
		finally
		{
			this.DataProvider.CommandTimeout = commandTimeout;
		}
	}

	/// <summary>
	/// Lets the data provider restore its data structures after a database restore
	/// </summary>
	public void FinalizeRestore()
	{
		var temp = this.DataProvider as Warehouse.Data.SQL.DataProvider;
		temp?.EnsureDataStructureAfterRestore();
	}

	/// <summary>
	/// Retrieves last sync time stored in the configuration
	/// </summary>
	/// <returns>Date and time at which the last sync was performed, null if never</returns>
	public DateTime? GetLastSyncTime()
	{
		// Might happen on service account restore etc.
		if(BusinessDomain.DataAccessProvider == null)
			return null;
		var temp = this.DataProvider.GetLocalConfigByKey(ConfigKeyLastSyncTime) ?? this.DataProvider.GetConfigurationByKey(ConfigKeyLastSyncTime, DefaultConfigId);
		DateTime asDate;
		if(String.IsNullOrWhiteSpace(temp) || !DateTime.TryParse(temp, out asDate))
			return null;
		return asDate;
	}

	/// <summary>
	/// Stores the date of the last sync
	/// </summary>
	/// <param name="value">Time to store as the last replica synchronization</param>
	public void SetLastSyncTime(DateTime value)
	{
		// Might happen on service account restore etc.
		if(BusinessDomain.DataAccessProvider == null)
			return;
		var transaction = new DbTransaction(this.DataProvider, System.Data.IsolationLevel.ReadCommitted);
		try
		{
			this.DataProvider.SetLocalConfig(ConfigKeyLastSyncTime, value.ToString("O"));
			this.DataProvider.DisableTracking();
			try
			{
				this.DataProvider.SetConfiguration(ConfigKeyLastSyncTime, DefaultConfigId, value.ToString("O"));
			}
			finally
			{
				this.DataProvider.EnableTracking();
			}
			transaction.Complete();
		}
		finally
		{
			transaction.Dispose();
		}
	}

	/// <summary>
	/// Sends the error log to the server if a handler is configured
	/// </summary>
	public void SendErrorLog()
	{
		var syncUpdateHandler = this._CustomSyncCommandHandlers.FirstOrDefault((_) => _.CommandName == "Sync.SendServerLog");
		syncUpdateHandler?.Execute(new Dictionary<string, object>(), null);
	}

	/// <summary>
	/// Provides support for requesting current changing mode for the inventory
	/// </summary>
	/// <returns>True when all pending change log entries belong to the locations table</returns>
	protected override bool CanProcessManagementChangeRequests()
	{
		// Only the first 1000 change log entries from tick 1 are checked; an empty log also yields
		// true.
		return this._GetChangeLogRows(1, 1000).All((_) => _.Table == StringResources.GetString(-1678056596));
	}
	#endregion

	Dictionary<long, string> IClientManagingAdapter.LocationsManagement {
		get {
			return base.LocationsManagement;
		}
	}

	HashSet<long> IClientManagingAdapter.AllLocalLocations {
		get {
			return base.AllLocalLocations;
		}
	}

	HashSet<long> IClientManagingAdapter.AllLocalOrUnknownLocations {
		get {
			return base.AllLocalOrUnknownLocations;
		}
	}
	void IClientManagingAdapter.EnablePendingOperationsProcessing() {
		base.EnablePendingOperationsProcessing();
	}

	void IClientManagingAdapter.DisablePendingOperationsProcessing() {
		base.DisablePendingOperationsProcessing();
	}
}
