using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.EventLog;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Warehouse.Sync.Common.GDPR;
using Warehouse.Sync.Common.MetroMars;
using Warehouse.Sync.Common.Navision;
using Warehouse.Sync.Common.RsGe;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// The sync part's feeds to outside servers (Navision, METRO B2B, RS.GE, each against its stand-in
/// on 127.0.0.1), the catalogue's rules and the requests kept for the site that manages an
/// operation; the cloud group sync's engine: the SQL sync adapter's replica bookkeeping, the GDPR
/// field encryption it plugs into the entities, and where the group sync stops at its hidden names.
/// </summary>
[Collection("ModulesDatabase")]
public class SyncTests
{
    private static void Run(string kind, Action<DataProvider> test)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        BusinessDomain.AppConfiguration ??= new ConfigurationProvider();
        DataHelper.ProductName ??= "MineLor";
        try {
            test(provider);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    private static Sale NewSale()
    {
        var sale = new Sale { Id = 31, Date = new DateTime(2026, 12, 14), PartnerCode = "C-1", PartnerName = "Buyer", LocationCode = "L-1" };
        sale.Details.Add(new SaleDetail { ItemCode = "A-1", ItemName = "Soap", Quantity = 2, PriceOut = 5 });
        sale.Details.Add(new SaleDetail { ItemCode = "A-2", ItemName = "Sponge", Quantity = 0, PriceOut = 3 });
        return sale;
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void NavisionFeedPostsEachSaleOnceAndARefusedLoginIsAnAuthError(string kind) => Run(kind, provider => {
        using var stub = new NavisionStub("nav", "secret");
        ServiceHelper.SetServiceEnabled(ServiceType.NavisionConnector, true);
        ServiceHelper.SetServiceConfigured(ServiceType.NavisionConnector, true);
        Assert.True(new NavisionConnectorSettings { EndpointUrl = stub.Url + "/", Username = "CORP\\nav", Password = "secret", SendLocationCode = true }.SetInLocalConfig());

        NavisionConnectorSettings settings = NavisionConnectorSettings.GetFromLocalConfig();
        Assert.Equal("secret", settings.Password);
        Sale sale = NewSale();
        using (NavisionConnector connector = settings.CreateConnector()) {
            Assert.Equal(NavisionSendResult.Success, connector.SendSale(sale));
            Assert.Equal(NavisionSendResult.Success, connector.SendSale(sale));
        }

        var header = stub.Headers.Values.Single();
        Assert.Equal(new[] { sale.FormattedOperationNumber, "C-1", "31" }, new[] { (string) header["No"], (string) header["Sell_to_Customer_No"], (string) header["External_Document_No"] });
        var line = stub.Lines.Values.Single();
        Assert.Equal(new[] { "10000", "A-1" }, new[] { (string) line["Line_No"], (string) line["No"] });
        Assert.Equal(10m, (decimal) line["Amount"]);

        settings.Password = "wrong";
        using (NavisionConnector connector = settings.CreateConnector())
            Assert.Equal(NavisionSendResult.AuthError, connector.SendSale(NewSale()));
    });

    [Fact]
    public void NavisionSettingsNeedTheServiceEnabledAndConfigured() => Run("SQLite", provider => {
        new NavisionConnectorSettings { EndpointUrl = "http://127.0.0.1:1/", Username = "nav" }.SetInLocalConfig();
        ServiceHelper.SetServiceEnabled(ServiceType.NavisionConnector, true);
        Assert.Null(NavisionConnectorSettings.GetFromLocalConfig());
        ServiceHelper.SetServiceConfigured(ServiceType.NavisionConnector, true);
        Assert.NotNull(NavisionConnectorSettings.GetFromLocalConfig());
        ServiceHelper.ClearAllServiceConfiguration();
        Assert.Null(NavisionConnectorSettings.GetFromLocalConfig());
    });

    private static XDocument InvoiceXml(params (string code, int quantity, decimal net)[] lines) =>
        new XDocument(new XElement("Root", new XElement("Invoice", new XElement("InvoiceReport",
            new XElement("InvoiceHeadings", new XElement("InvoiceNumber", "2026/118"), new XElement("InvoiceIdDate", "2026-12-10"),
                new XElement("Currency", "HUF"), new XElement("Sellers", new XElement("SellersRow", "METRO Kft."), new XElement("TaxNumber", "10480006"))),
            new XElement("IssueLabeling", lines.Select(l => new XElement("LabelLine", new XElement("SupplierItemCode", l.code), new XElement("EAN", "599" + l.code),
                new XElement("UnitOfMeasure", "pcs"), new XElement("Quantity", l.quantity), new XElement("VATRate", 27), new XElement("AmountNet", l.net),
                new XElement("AmountGross", l.net * 1.27m)))),
            new XElement("InvoiceFooter", new XElement("DueToHUF", 1))))));

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void MetroMarsInvoicesOfTheLastMonthAreReadAndConfirmed(string kind) => Run(kind, provider => {
        using var stub = new MetroMarsStub("client-7", "key-7");
        ConfigEntry.SaveValue(MetroMarsConnector.ServerConfigKey, stub.Url);
        stub.Invoices["D-1"] = new MetroMarsStub.Invoice { Number = "2026/118", Date = DateTime.Today.AddDays(-4), Issuer = "METRO", Xml = InvoiceXml(("1001", 3, 1500m), ("1002", 2, 300m)) };
        stub.Invoices["D-2"] = new MetroMarsStub.Invoice { Number = "2026/007", Date = DateTime.Today.AddDays(-45), Issuer = "METRO", Xml = InvoiceXml() };
        Assert.True(MetroMarsConnectorSettings.SaveLocationSettings(1, "Shop", "client-7", "key-7"));

        MetroMarsConnectorSettings settings = MetroMarsConnectorSettings.GetFromLocalConfig(1);
        using (MetroMarsConnector connector = settings.CreateConnector()) {
            MetroMarsInvoice listed = connector.GetAllInvoices(null, null).Single();
            Assert.Equal(new[] { "D-1", "2026/118" }, new[] { listed.Id, listed.Number });

            MetroMarsInvoice invoice = connector.GetInvoiceById("D-1");
            Assert.Equal(new[] { "1001", "1002" }, invoice.Details.Select(d => d.ItemCode));
            Assert.Equal(500m, invoice.Details[0].UnitPrice);
            Assert.Equal(1800m, invoice.TotalAmount);

            connector.SetInvoiceConfirmed("D-1");
            Assert.True(stub.Invoices["D-1"].Confirmed);
            Assert.Throws<Exception>(() => connector.GetInvoiceById("D-9"));
        }

        using (var stranger = new MetroMarsConnector("client-7", "other"))
            Assert.Throws<Exception>(() => stranger.GetAllInvoices(null, null));
    });

    [Fact]
    public void RsGeConnectorChecksTheServiceUserAtTheServiceTheSettingNames() => Run("SQLite", provider => {
        using var stub = new RsGeStub("seller", "secret", 777);
        string before = BusinessDomain.AppConfiguration.RsGeServiceUrl;
        BusinessDomain.AppConfiguration.RsGeServiceUrl = stub.Url;
        try {
            Assert.True(new RsGeConnector("seller", "secret", 0, 0).CheckUserAndPassword());
            Assert.False(new RsGeConnector("seller", "wrong", 0, 0).CheckUserAndPassword());
        } finally {
            BusinessDomain.AppConfiguration.RsGeServiceUrl = before;
        }
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AnEditOfAnotherSitesOperationIsKeptAsARequestForIt(string kind) => Run(kind, provider => {
        Sale sale = NewSale();
        sale.Note = new string('x', 6000);
        Assert.True(Helper.RequestOperationEdit(sale));

        Assert.True(InternalLogEntry.GetAll(LogLevel.OperationEdit).Count >= 3);
        Assert.Equal(new[] { 31L }, Helper.GetAllOperationEditRequests(OperationType.Sale));
        Assert.Empty(Helper.GetAllOperationEditRequests(OperationType.Purchase));
        Assert.Empty(Helper.GetAllOperationAnnulmentRequests(OperationType.Sale));
    });

    [Fact]
    public void AnAnnulmentOfAnotherSitesOperationIsKeptAsARequestForIt() => Run("SQLite", provider => {
        Sale putaway = NewSale();
        putaway.OperationType = OperationType.ALEVEL_PUTAWAY;
        putaway.LocationId = 1;
        Operation.GetPendingHandlers[OperationType.ALEVEL_PUTAWAY] = id => null;
        User user = BusinessDomain.LoggedUser;
        BusinessDomain.LoggedUser = new User { Id = 1 };
        try {
            Helper.RequestOperationAnnul(putaway);
            Assert.Equal(new[] { 31L }, Helper.GetAllOperationAnnulmentRequests(OperationType.ALEVEL_PUTAWAY));
        } finally {
            Operation.GetPendingHandlers.Remove(OperationType.ALEVEL_PUTAWAY);
            BusinessDomain.LoggedUser = user;
        }
    });

    [Fact]
    public void GdprSettingsEncryptAPartnersEmailCutToFitItsColumnAndReadItBack()
    {
        byte[] key = Enumerable.Range(1, 32).Select(i => (byte) i).ToArray(), iv = Enumerable.Range(1, 16).Select(i => (byte) i).ToArray();
        string json = JsonConvert.SerializeObject(new[] { new { Field = "PartnerEmail", Algorithm = "AES", IV = iv, Key = key } });
        var provider = new ClientEncryptionProvider(JsonConvert.DeserializeObject<FieldSettingsDescription[]>(json));
        Assert.True(provider.HasPartnerSettings);
        Assert.False(provider.HasUserSettings);

        var stored = new DbFieldEventArgs(DataField.PartnerEmail, "ana.maria@example.com", 40);
        provider.PartnerOnPropertySerialized(stored);
        string cipher = (string) stored.Value;
        Assert.StartsWith(FieldSettingsDescription.ENCRYPTED_VALUE_PREFIX, cipher);
        Assert.True(cipher.Length <= 40);

        var read = new DbFieldEventArgs(DataField.PartnerEmail, cipher);
        provider.PartnerOnPropertyDeserialized(read);
        Assert.Equal("ana.maria@examp", read.Value);

        var other = new DbFieldEventArgs(DataField.PartnerName2, "Plain");
        provider.PartnerOnPropertySerialized(other);
        Assert.Equal("Plain", other.Value);
    }

    [Fact]
    public void PendingOperationsNeedARegisteredReaderAndCorrectionsEditFreely()
    {
        Assert.False(DatabaseRegistry.IsPendingCreationAvailable(OperationType.STORAGE_MOVEMENT, 1));
        Operation.GetPendingHandlers[OperationType.ALEVEL_PUTAWAY] = id => null;
        try {
            Assert.True(DatabaseRegistry.IsPendingCreationAvailable(OperationType.ALEVEL_PUTAWAY, 1));
            Assert.False(DatabaseRegistry.IsPendingCreationAvailable(OperationType.ALEVEL_PUTAWAY, 0));
        } finally {
            Operation.GetPendingHandlers.Remove(OperationType.ALEVEL_PUTAWAY);
        }
        Assert.True(DatabaseRegistry.IsPendingEditAvailable(OperationType.ALEVEL_MOVE));
        Assert.False(DatabaseRegistry.IsPendingEditAvailable(OperationType.REPLENISHMENT_RQ));
        Assert.True(DatabaseRegistry.IsUnrestrictedEditAvailable(OperationType.STORAGE_CORRECTION));
        Assert.Equal("DimSubItem2Contact", DatabaseRegistry.TrackedTables["DimSubItem2Contact"].Table);
        Assert.Equal("SyncLog", DatabaseRegistry.SystemTables["SyncLog"].Table);
    }

    private static readonly Assembly warehouse = typeof(BusinessDomain).Assembly;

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

    // the local replica mirror (DatabaseSyncManager, started by the Hub's start-up launcher): it copies each table by the columns the schema gives it;
    // its start tells the listeners it tries to connect and stops at its thread's hidden name, and the replica's id and the replica database are known by hidden names
    [Fact]
    public void TheReplicaMirrorsStartStopsAtItsThreadsHiddenNameAfterItTellsItTriesToConnect() => Run("SQLite", provider => {
        Assert.Contains("BarCode1", provider.ItemDefaultFields.Select(f => provider.FieldsTable.GetFieldName(f)));
        Type mirror = warehouse.GetType("DatabaseSyncManager");
        BusinessDomain.AppConfiguration = new ConfigurationProvider(); // the replica id is kept in the program's settings file, not in an earlier test's in-memory holder
        var states = new System.Collections.Generic.List<ConnectionMode>();
        EventHandler listener = (o, e) => states.Add((ConnectionMode) mirror.GetMethod("GetState").Invoke(null, null));
        mirror.GetMethod("AddStatusListener").Invoke(null, new object[] { listener });
        try {
            var failed = Assert.Throws<TargetInvocationException>(() => mirror.GetMethod("StartSync").Invoke(null, null));
            Assert.Contains("StringResources", failed.InnerException.StackTrace);
            Assert.Equal(new[] { ConnectionMode.TryingConnect }, states.ToArray());
            foreach (var (name, args) in new[] { ("HasReplicaId", new object[0]), ("IsReplicaDatabase", new object[] { provider }) })
                Assert.Contains("StringResources", Assert.Throws<TargetInvocationException>(() => mirror.GetMethod(name).Invoke(null, args)).InnerException.StackTrace);
        } finally {
            mirror.GetMethod("StopSync").Invoke(null, null);
            mirror.GetMethod("RemoveStatusListener").Invoke(null, new object[] { listener });
        }
    });
}
