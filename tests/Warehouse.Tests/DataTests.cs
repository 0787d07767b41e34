using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Warehouse.Data;
using Xunit;

/// <summary>
/// The rules the data layer rests on, for each provider: a new database gets the schema, values
/// go in and come back as parameters, and a transaction either stands whole or leaves nothing.
/// The MariaDB cases run when WAREHOUSE_TEST_MYSQL ("server;port;user;password", set by .ci/run) is set.
/// </summary>
public class DataTests
{
    public static IEnumerable<object[]> Providers => new[] { new object[] { "SQLite" }, new object[] { "MySQL" } };

    private class PartnerRow
    {
        [DbColumn("Company")]
        public string Name { get; set; }
        public long ID { get; set; }
        public int PriceGroup { get; set; }
    }

    private static DataProvider NewDatabase(string kind)
    {
        string name = "warehouse_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        DataProvider provider;
        if (kind == "SQLite") {
            provider = DataProvider.CreateProvider(typeof(Warehouse.Data.SQLite.DataProvider).FullName, null, string.Empty, 0, string.Empty, string.Empty);
            name = Path.Combine(Path.GetTempPath(), name + ".db3");
        } else {
            string[] server = Environment.GetEnvironmentVariable("WAREHOUSE_TEST_MYSQL")?.Split(';');
            if (server == null)
                return null;
            provider = DataProvider.CreateProvider(typeof(Warehouse.Data.MySQL.DataProvider).FullName, null, server[0], uint.Parse(server[1]), server[2], server[3]);
        }

        Assert.False(provider.CheckDatabaseExists(name));
        provider.CreateDatabase(name);
        return provider;
    }

    private static void Drop(DataProvider provider)
    {
        string name = provider.Database;
        provider.DropDatabase(name);
        Assert.False(provider.CheckDatabaseExists(name));
        provider.Dispose();
    }

    [Theory, MemberData(nameof(Providers))]
    public void NewDatabaseHasTheSchema(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            Assert.True(provider.CheckDatabaseExists(provider.Database));
            Assert.True(provider.IsDatabaseConnected);
            Assert.Equal(provider.ProviderVersion, provider.ExecuteScalar<string>("SELECT Version FROM system"));
            foreach (string table in new[] { "configuration", "objects", "partners", "goods", "users", "operations", "operationstemp", "payments", "kds_lines" })
                Assert.Equal(0, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM " + table));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void ValuesRoundTripAsParameters(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            const string name = "O'Brien; DROP TABLE partners; --";
            provider.ExecuteNonQuery("INSERT INTO partners (Company, PriceGroup) VALUES (@name, @group)",
                new DbParam("name", name), new DbParam("@group", OperationTypeOf(3)));
            long id = provider.GetLastAutoId();
            provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES (@name)", new DbParam("name", "other"));

            PartnerRow row = provider.ExecuteObject<PartnerRow>("SELECT ID, Company, PriceGroup FROM partners WHERE Company = @name", new DbParam("name", name));
            Assert.Equal(id, row.ID);
            Assert.Equal(name, row.Name);
            Assert.Equal(3, row.PriceGroup);
            Assert.Null(provider.ExecuteObject<PartnerRow>("SELECT ID, Company FROM partners WHERE ID = @id", new DbParam("id", -5)));

            List<ObjectsContainer<long, string>> all = provider.ExecuteList<ObjectsContainer<long, string>>("SELECT ID, Company FROM partners ORDER BY ID");
            Assert.Equal(new[] { name, "other" }, all.ConvertAll(p => p.Value2));
            Assert.Equal(2, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM partners WHERE ID >= @id", new DbParam("id", id)));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void ConfigurationIsStoredOncePerKeyAndUser(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            Assert.Null(provider.GetConfigurationByKey("Setting"));
            provider.SetConfiguration("Setting", null, "first");
            provider.SetConfiguration("Setting", null, "second");
            provider.SetConfiguration("Setting", 7, "user's");
            Assert.Equal("second", provider.GetConfigurationByKey("Setting"));
            Assert.Equal(2, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM configuration"));
        } finally {
            Drop(provider);
        }
    }

    private static OperationType OperationTypeOf(int value) => (OperationType) value;

    private class Document
    {
        public double Total;
        public List<Document> Details = new List<Document>();
    }

    [Theory, MemberData(nameof(Providers))]
    public void TransactionCommitsWholeOrRestoresEverything(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            var detail = new Document { Total = 1 };
            var document = new Document { Total = 10, Details = { detail } };
            using (var outer = new DbTransaction(provider)) {
                outer.SnapshotObject(document);
                document.Total = 20;
                detail.Total = 2;
                provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES (@name)", new DbParam("name", "kept?"));
                using (var inner = new DbTransaction(provider))
                    provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES (@name)", new DbParam("name", "inner"));
                // The inner one was not completed, so completing the outer one rolls both back.
                outer.Complete();
            }
            Assert.Equal(0, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM goods"));
            Assert.Equal(10, document.Total);
            Assert.Equal(1, detail.Total);

            using (var transaction = new DbTransaction(provider)) {
                provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES (@name)", new DbParam("name", "kept"));
                transaction.Complete();
            }
            Assert.Equal("kept", provider.ExecuteScalar<string>("SELECT Name FROM goods"));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void KitchenSeesOpenOrdersAndRecentSalesAndMarksThem(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO goodsgroups (Name, Code) VALUES ('Grill', '710')");
            provider.ExecuteNonQuery("INSERT INTO goods (Name, GroupID) VALUES ('Steak', @group)", new DbParam("group", provider.GetLastAutoId()));
            long item = provider.GetLastAutoId();
            const string line = "INSERT INTO {0} (OperType, Acct, GoodID, Qtty, Date, UserRealTime) VALUES (@type, @acct, @item, 1, @at, @at)";
            provider.ExecuteNonQuery(string.Format(line, "operationstemp"), new DbParam("type", 33), new DbParam("acct", 0), new DbParam("item", item), new DbParam("at", DateTime.Now.AddMinutes(-3)));
            long order = provider.GetLastAutoId();
            provider.ExecuteNonQuery(string.Format(line, "operationstemp"), new DbParam("type", 33), new DbParam("acct", 7), new DbParam("item", item), new DbParam("at", DateTime.Now));
            provider.ExecuteNonQuery(string.Format(line, "operations"), new DbParam("type", 2), new DbParam("acct", 12), new DbParam("item", item), new DbParam("at", DateTime.Now));
            provider.ExecuteNonQuery(string.Format(line, "operations"), new DbParam("type", 2), new DbParam("acct", 11), new DbParam("item", item), new DbParam("at", DateTime.Now.AddHours(-9)));

            List<KdsRow> rows = provider.GetKdsRows(true, true, 8, 0);
            Assert.Equal(new long[] { 0, 12 }, rows.ConvertAll(r => r.Acct));
            Assert.All(rows, r => { Assert.Equal("710", r.GroupCode); Assert.False(r.Prepared); });
            Assert.InRange(rows[0].AgeSeconds, 170, 400);
            Assert.Empty(provider.GetKdsRows(true, false, 8, 99));

            KdsMarkResult marked = provider.MarkKdsLines(33, new[] { order, order + 1000 }, true, 5);
            Assert.Equal(1, marked.Updated);
            Assert.Equal(1, marked.Refused);
            Assert.Equal("-1", provider.ExecuteScalar<string>("SELECT Lot FROM operationstemp WHERE ID = @id", new DbParam("id", order)));
            Assert.True(provider.GetKdsRows(true, false, 8, 0).Single().Prepared);
            Assert.Equal(1, provider.MarkKdsLines(33, new[] { order }, true, 5).Refused);

            provider.ExecuteNonQuery("UPDATE kds_lines SET State = @served", new DbParam("served", KdsRow.StateServed));
            Assert.Empty(provider.GetKdsRows(true, false, 8, 0));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void FixedAssetKeepsItsRegisterDepreciationAndMovements(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES ('Supplier')");
            var asset = new FixedAsset {
                Code = "FA1", Name = "Van", AcquisitionDate = new DateTime(2026, 1, 5), AcquisitionCost = 1200, UsefulLifeMonths = 12,
                Method = DepreciationMethod.DecliningBalance, DecliningFactor = 2, PartnerId = provider.GetLastAutoId()
            };
            provider.SaveFixedAsset(asset, 3);
            Assert.True(asset.Id > 0);
            asset.Status = FixedAssetStatus.InService;
            asset.InServiceDate = new DateTime(2026, 2, 1);
            provider.SaveFixedAsset(asset, 3);
            provider.ExecuteNonQuery("INSERT INTO fixed_asset_depreciation (AssetID, Year, Month, Amount) VALUES (@id, 2026, 2, 100)", new DbParam("id", asset.Id));

            FixedAsset read = provider.GetAllFixedAssets().Single();
            Assert.Equal(new DateTime(2026, 2, 1), read.InServiceDate);
            Assert.Equal(FixedAssetStatus.InService, read.Status);
            Assert.Equal(DepreciationMethod.DecliningBalance, read.Method);
            Assert.Null(read.DisposalDate);
            Assert.Equal("Supplier", read.PartnerName);
            Assert.Equal(1100, read.BookValue);
            Assert.Equal(1, provider.GetDepreciationCount(asset.Id));

            var movement = new AssetMovementRow { AssetId = asset.Id, Kind = AssetMovementKind.Transfer, Date = new DateTime(2026, 3, 1), ToArea = "Depot", Status = AssetMovementStatus.Waiting };
            provider.InsertAssetMovement(movement);
            provider.SetAssetMovementStatus(movement.Id, AssetMovementStatus.Applied, 4, new DateTime(2026, 3, 2));
            AssetMovementRow stored = provider.GetAssetMovement(movement.Id);
            Assert.Equal(AssetMovementKind.InternalTransfer, stored.Kind);
            Assert.Equal("Depot", stored.ToArea);
            Assert.Equal(AssetMovementStatus.Approved, stored.Status);
            Assert.Equal(4, stored.ApprovedBy);
            Assert.Equal(new DateTime(2026, 3, 2), stored.AppliedAt);

            provider.DeleteFixedAsset(asset.Id);
            Assert.Null(provider.GetFixedAssetById(asset.Id));
        } finally {
            Drop(provider);
        }
    }
}
