/*
 * Page for the FiscalCancel command, with no settings and no result items.
 */
using Warehouse.Data;

internal sealed class BlankDevicePage : DeviceCommandTable
{
	public BlankDevicePage()
		:base(DeviceCommands.FiscalCancel)
	{
	}
}
