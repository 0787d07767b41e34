namespace Warehouse.Sync.Common
{
	/// <summary>The names of the parameters the cloud's lookups are asked with.</summary>
	public static class SyncParam
	{
		/// <summary>The Hub replica (the database in its group) that asks.</summary>
		public const string DatabaseGroupId = "DatabaseGroupId";
	}
}
