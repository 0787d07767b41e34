namespace Warehouse.Data
{
	/// <summary>What the program tells of the machine it runs on.</summary>
	public static class HostInfo
	{
		/// <summary>The machine's network name.</summary>
		public static string DeviceName => Environment.MachineName;
	}
}
