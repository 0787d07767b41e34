/*
 * Command table for DeviceCommands.Reserved92, with no settings or value items.
 */
using Warehouse.Data;

internal sealed class ReservedCommand92 : DeviceCommandTable
{
	public ReservedCommand92 () : base (DeviceCommands.Reserved92)
	{
	}
}
