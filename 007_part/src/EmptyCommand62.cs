/*
 * Command table for DeviceCommands.Empty62, with no settings, value items or handler.
 */
using Warehouse.Data;

internal sealed class EmptyCommand62 : DeviceCommandTable
{
	public EmptyCommand62 () : base (DeviceCommands.Empty62)
	{
	}
}
