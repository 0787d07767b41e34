namespace Warehouse.Business.Devices
{
	/// <summary>What the user answered to a device error: whether to try the command again.</summary>
	public partial struct HardwareErrorResponse
	{
		public bool Retry { get; set; }
	}
}
