using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.GDPR;
using Xunit;

/// <summary>
/// The cloud group sync's engine (003): the SQL sync adapter's replica bookkeeping in the
/// database, the GDPR field encryption it plugs into the entities, and where the group sync
/// (SyncManager and its SyncWorker) stops at its hidden names.
/// </summary>
[Collection("ModulesDatabase")]
public class SyncEngineTests
{
    private static readonly Assembly warehouse = typeof(BusinessDomain).Assembly;

    private static void Run(string kind, Action<DataProvider> test)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        BusinessDomain.AppConfiguration ??= new ConfigurationProvider();
        try {
            test(provider);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    /// <summary>The program's adapter for the provider's kind of database (ClientSessionHelper picks it by the provider's type).</summary>
    private static IClientManagingAdapter Adapter(DataProvider provider) => (IClientManagingAdapter) Activator.CreateInstance(warehouse.GetType(
        provider is Warehouse.Data.SQLite.DataProvider ? "SqliteDatabaseUpdater" : "MySqlDataProviderHost"), provider);

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheReplicasIdAndLastSyncAreKeptLocallyAndSharedAndOnlyTheLocalWriteIsALocalChange(string kind) => Run(kind, provider => {
        provider.ExecuteNonQuery("INSERT INTO Report_Dates (ReplicaID) VALUES (NULL)");
        var writes = new List<string>();
        EventHandler<DataCommandEventArgs> watch = (sender, e) => writes.Add(e.Sql);
        provider.CommandExecuted += watch;
        IClientManagingAdapter adapter = Adapter(provider);
        Guid replica = Guid.NewGuid();
        try {
            adapter.SetReplicaId(replica);
        } finally {
            provider.CommandExecuted -= watch;
        }

        Assert.Equal(replica.ToString(), provider.GetLocalConfigByKey("Sync.ReplicaId"));
        Assert.Equal(replica.ToString(), provider.GetConfigurationByKey("Sync.ReplicaId", -100));
        Assert.Equal(replica.ToString(), provider.ExecuteScalar<string>("SELECT ReplicaID FROM Report_Dates"));
        // the shared value is written with tracking off: only the local value's update and insert and the report dates are local changes
        Assert.Equal(2, writes.Count(sql => sql.Contains("configuration")));
        Assert.Contains("Report_Dates", writes.Last());
        Assert.True(provider.TrackingEnabled);
        Assert.Equal(replica, adapter.GetReplicaId(false));

        var synced = new DateTime(2026, 12, 14, 13, 30, 0);
        adapter.SetLastSyncTime(synced);
        Assert.Equal(synced, adapter.GetLastSyncTime());
        Assert.Equal(-1L, adapter.GetLastSyncTickCount());
    });

    [Fact]
    public void GdprSettingsKeepAPartnersEmailEncryptedInTheDatabaseWhileTheProgramReadsItPlain() => Run("SQLite", provider => {
        byte[] key = Enumerable.Range(1, 32).Select(i => (byte) i).ToArray(), iv = Enumerable.Range(1, 16).Select(i => (byte) i).ToArray();
        var settings = JsonConvert.DeserializeObject<GDPRSettingsDescription>(JsonConvert.SerializeObject(new {
            FieldSettings = new[] { new { Field = "PartnerEmail", Algorithm = "AES", IV = iv, Key = key } } }));
        Type hooks = warehouse.GetType("GdprHooks");
        hooks.GetMethod("Register").Invoke(null, new object[] { settings });
        Partner partner;
        try {
            partner = new Partner { Name = "Ana", Email = "ana@example.com" }.CommitChanges();
            Assert.Equal("ana@example.com", Partner.GetById(partner.Id).Email);
        } finally {
            hooks.GetMethod("Unregister").Invoke(null, null);
        }

        string stored = provider.ExecuteScalar<string>("SELECT eMail FROM partners WHERE ID = @id", new DbParam("id", partner.Id));
        Assert.StartsWith(FieldSettingsDescription.ENCRYPTED_VALUE_PREFIX, stored);
        Assert.Equal(stored, Partner.GetById(partner.Id).Email);
        Assert.Equal("Ana", provider.ExecuteScalar<string>("SELECT Company FROM partners WHERE ID = @id", new DbParam("id", partner.Id)));
    });

    [Fact]
    public void TheGroupSyncStopsAtItsHiddenNamesBeforeItReachesTheHub() => Run("SQLite", provider => {
        IClientManagingAdapter adapter = Adapter(provider);
        adapter.SetReplicaId(Guid.NewGuid());
        object worker = Activator.CreateInstance(warehouse.GetType("SyncWorker"), adapter, new AutoResetEvent(false));
        // the worker reads whether the replica had its first exchange by a hidden value
        var started = Assert.Throws<TargetInvocationException>(() => worker.GetType().GetMethod("Start").Invoke(worker, null));
        Assert.Contains("StringResources", started.InnerException.StackTrace);
        Assert.Equal(SyncState.None, (SyncState) worker.GetType().GetMethod("GetState").Invoke(worker, null));

        // the program's start names its worker thread by a hidden string: nothing is sent
        MethodInfo startSync = warehouse.GetType("SyncManager").GetMethod("StartSync");
        var failed = Assert.Throws<TargetInvocationException>(() => startSync.Invoke(null, null));
        Assert.Contains("StringResources", failed.InnerException.StackTrace);
    });
}
