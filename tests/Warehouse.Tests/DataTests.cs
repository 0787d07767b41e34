using System;
using System.Collections.Generic;
using System.IO;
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
}
