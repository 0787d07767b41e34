/*
 * Command table for DeviceCommands.Placeholder90, with no settings or value items.
 */
using Warehouse.Data;

internal sealed class PlaceholderCommand90 : DeviceCommandTable
{
	public PlaceholderCommand90 () : base (DeviceCommands.Placeholder90)
	{
	}
}
