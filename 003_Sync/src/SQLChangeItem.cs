using Warehouse.Sync.Common;

namespace Warehouse.Sync.Data.SQL
{
	/// <summary>A row of the SQL change log, read as the change it records.</summary>
	internal class SQLChangeItem : ChangeItem
	{
	}
}
