using Warehouse.Sync.Common;

namespace Warehouse.Sync.Data.SQL
{
	/// <summary>
	/// One row of the SQL change log, read by the sync adapter into a change set.
	/// </summary>
	public class SQLChangeItem : ChangeItem
	{
	}
}
