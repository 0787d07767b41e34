namespace Warehouse.Sync.Common
{
	/// <summary>The cloud group whose replicas manage the locations.</summary>
	public static class ManagementGroup
	{
		/// <summary>The group's name as last read from the service; null before.</summary>
		public static string ManagementGroupNameCached { get; set; }
	}
}
