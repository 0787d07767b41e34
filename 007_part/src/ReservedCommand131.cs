/*
 * Command table for DeviceCommands.Reserved131, with no settings or value items.
 */
using Warehouse.Data;

internal sealed class ReservedCommand131 : DeviceCommandTable
{
	public ReservedCommand131 () : base (DeviceCommands.Reserved131)
	{
	}
}
