namespace Warehouse.Sync.Data.SQL
{
	/// <summary>The columns of the change log table (change_log) the sync adapter names in its own statements.</summary>
	public static class ChangeTable
	{
		public const string TickCountField = "TickCount";
	}
}
