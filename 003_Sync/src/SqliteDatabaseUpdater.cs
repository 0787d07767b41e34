/*
 * SQLite sync adapter that supplies the SqliteSchemaMigrator as its provisioner. It records
 * provisioning state with isTest set to true whatever the caller passed. It creates the operation
 * property table after bulk inserts, and the waybill table when tables are created.
 */
using Warehouse.Data.SQLite;
using Warehouse.SharedResources;

internal sealed class SqliteDatabaseUpdater : SqlSyncAdapter<DataProvider, SqliteSchemaMigrator>
{
    public SqliteDatabaseUpdater(DataProvider dataProvider) : base(dataProvider) { }

    protected override SqliteSchemaMigrator CreateProvisioner()
    {
        return new SqliteSchemaMigrator(DataProvider);
    }

    protected override void StoreProvisionState(int before, int after, bool isTest)
    {
        base.StoreProvisionState(before, after, true);
    }

    protected override void AfterBulkInsert()
    {
        _ = DataProvider.ExecuteNonQuery(SqlScripts.CreateOperationPropertyTable);
    }

    protected override void OnCreateTables()
    {
        _ = DataProvider.ExecuteNonQuery(SqlScripts.CreateRsGeWaybillTable);
    }
}
