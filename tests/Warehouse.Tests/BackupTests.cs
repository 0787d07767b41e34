using System;
using System.IO;
using System.Threading;
using Warehouse.Business.Backup;
using Warehouse.Data;
using Xunit;

/// <summary>
/// Backups made and restored through BackupService on each provider (the MariaDB case runs when
/// WAREHOUSE_TEST_MYSQL is set).
/// </summary>
[Collection("ModulesDatabase")]
public class BackupTests
{
    private static string NewName(string kind)
    {
        string name = "warehouse_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        return kind == "SQLite" ? Path.Combine(Path.GetTempPath(), name + ".db3") : name;
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void BackupIsListedAndRestoredIntoANewDatabase(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        // A restore takes a plain name, which SQLite keeps in the program's data folder.
        string source = provider.Database, restored = Path.GetFileNameWithoutExtension(NewName(kind));
        string folder = Path.Combine(Path.GetTempPath(), "warehouse_backups_" + Guid.NewGuid().ToString("N"));
        try {
            foreach (string name in new[] { "first", "second", "third" })
                provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES (@name)", new DbParam("name", name));
            provider.ExecuteNonQuery("DELETE FROM partners WHERE Company = 'third'");
            provider.ExecuteNonQuery("INSERT INTO operationstemp (OperType) VALUES (1)");

            BackupFileInfo made = BackupService.CreateBackup(provider, BackupTrigger.Manual, null, CancellationToken.None, folder);
            BackupFileInfo listed = Assert.Single(BackupService.ListBackups(folder));
            Assert.Equal(made.Path, listed.Path);
            Assert.Equal(source, listed.Manifest.Database);
            Assert.Equal(BackupTrigger.Manual, listed.Manifest.Trigger);

            RestoreResult result = BackupService.Restore(provider, made.Path, restored, null, CancellationToken.None, false);
            Assert.Equal(kind == "SQLite", result.UsedNativeCopy);
            Assert.Equal(made.Manifest.TotalRows, result.Rows);

            provider.Database = restored;
            provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES ('fourth')");
            Assert.Equal(new[] { "first", "second", "fourth" }, provider.ExecuteList<string>("SELECT Company FROM partners ORDER BY ID"));
            Assert.Equal(4, provider.GetLastAutoId());
            // The table left out of backups comes back empty.
            Assert.Equal(0, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM operationstemp"));
            provider.Database = source;

            // A name in use is refused unless the restore replaces it; then the replaced database is backed up first.
            Assert.Throws<ArgumentException>(() => BackupService.Restore(provider, made.Path, restored, null, CancellationToken.None, false));
            RestoreResult replaced = BackupService.Restore(provider, made.Path, restored, null, CancellationToken.None, true);
            Assert.True(File.Exists(replaced.ReplacedBackup));
        } finally {
            provider.Database = source;
            if (provider.CheckDatabaseExists(restored))
                provider.DropDatabase(restored);
            ModulesDatabaseCollection.Drop(provider);
            BackupArchive.TryDeleteFolder(folder);
        }
    }

    [Fact]
    public void DamagedBackupIsListedWithItsErrorAndNotRestored()
    {
        string folder = Path.Combine(Path.GetTempPath(), "warehouse_backups_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        try {
            string file = Path.Combine(folder, "stock-20240105-143000-manual.axbak");
            File.WriteAllText(file, "not a backup");
            BackupFileInfo info = Assert.Single(BackupService.ListBackups(folder));
            Assert.Null(info.Manifest);
            Assert.NotNull(info.Error);
            Assert.Throws<InvalidDataException>(() => BackupArchive.Open(file));
        } finally {
            BackupArchive.TryDeleteFolder(folder);
        }
    }
}
