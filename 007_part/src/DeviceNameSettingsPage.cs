/*
 * Page for the GetSerialNumber command; it has no settings and one string result item.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class DeviceNameSettingsPage : DeviceCommandTable
{
	public DeviceNameSettingsPage()
		:base(DeviceCommands.GetSerialNumber)
	{
		// This item is the only argument slot.
		AddValueItem(new TextParameter(typeof(string), Translator.GetString("Serial number")));
	}
}
