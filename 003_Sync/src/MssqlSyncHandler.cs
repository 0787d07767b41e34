/*
 * Fits synchronized rows to a SQL Server provider. Before rows are written, PrepareEntity adjusts
 * their DateTime values. The adapter's remaining hooks supply a BigIdSchemaMigration provisioner
 * and run the sync-table SQL after bulk inserts. They also run the sync-procedure SQL when the
 * database is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Sync.Common;

internal sealed class MssqlSyncHandler : SqlSyncAdapter<Warehouse.Data.MSSQL.DataProvider, BigIdSchemaMigration>
{
    public MssqlSyncHandler(Warehouse.Data.MSSQL.DataProvider provider) : base(provider)
    {
    }

    /// <summary>
    /// This is the lowest value accepted by SQL Server's datetime type.
    /// </summary>
    private static readonly DateTime mssqlMinDate = new DateTime(1753, 1, 1);

    protected override void PrepareEntity(EntityItem item)
    {
        base.PrepareEntity(item);

        // Tracked tables are checked before system tables, and a table found in neither is left
        // unchanged.
        TableDescriptor? table = DatabaseRegistry.TrackedTables[item.Table] ?? DatabaseRegistry.SystemTables[item.Table];
        if (table == null) return;

        // The loop below walks a snapshot made with ToArray because it assigns into item.Values
        // while iterating.
        HashSet<string> dateFields = new HashSet<string>(table.DateFields);

        // Convert date fields from json to MSSQL compatible format and handle overflow
        foreach (var entry in item.Values.ToArray())
        {
            if (entry.Value is DateTime value)
            {
                // In declared date fields, the value stays a DateTime but is raised to
                // mssqlMinDate, so DateTime.MinValue becomes 1753-01-01. In any other field, a
                // DateTime becomes a "yyyy-MM-dd" string and loses its time of day.
                if (dateFields.Contains(entry.Key))
                {
                    if (value < mssqlMinDate)
                    {
                        (item.Values)[entry.Key] = mssqlMinDate;
                    }
                }
                else
                {
                    (item.Values)[entry.Key] = value.ToString("yyyy-MM-dd");
                }
            }
        }
    }
 
    protected override BigIdSchemaMigration CreateProvisioner()
    {
        return new BigIdSchemaMigration(DataProvider);
    }

    protected override void AfterBulkInsert()
    {
        // The sync table is created only after the bulk insert has finished.
        DataProvider.ExecuteNonQuery(SyncSqlCreator.CreateSyncTable(), Array.Empty<DbParam>());
    }

    protected override void CreateDatabaseExtendedLogic()
    {
        DataProvider.ExecuteNonQuery(SyncSqlCreator.CreateSyncProcedures(), Array.Empty<DbParam>());
    }
}
