/*
 * Command table for DeviceCommands.Reserved88, with no settings or value items.
 */
using Warehouse.Data;

internal sealed class ReservedCommand88 : DeviceCommandTable
{
	public ReservedCommand88 () : base (DeviceCommands.Reserved88)
	{
	}
}
