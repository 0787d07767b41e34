/*
 * Sync adapter for the MySQL data provider; it supplies a MySQL schema upgrader as its
 * provisioner.
 */
using Warehouse.Data.MySQL;

internal sealed class MySqlDataProviderHost : SqlSyncAdapter<DataProvider, MySqlSchemaUpgrader>
{
	public MySqlDataProviderHost (Warehouse.Data.MySQL.DataProvider provider) : base (provider)
	{
	}

	protected override MySqlSchemaUpgrader CreateProvisioner ()
	{
		return new MySqlSchemaUpgrader (DataProvider);
	}
}
