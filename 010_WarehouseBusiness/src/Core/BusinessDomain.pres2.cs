using Warehouse.Business.Devices;

namespace Warehouse.Business
{
	public static partial class BusinessDomain
	{
		/// <summary>The devices the operations are finished on.</summary>
		public static DeviceManager DeviceManager { get; } = new DeviceManager ();
	}
}
