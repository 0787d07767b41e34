/*
 * Command table for DeviceCommands.NullDevice, with no settings or value items.
 */
using Warehouse.Data;

internal sealed class NullDeviceCommand65 : DeviceCommandTable
{
	public NullDeviceCommand65 () : base (DeviceCommands.NullDevice)
	{
	}
}
