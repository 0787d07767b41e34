/*
 * Page for the FiscalOpen command.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class PrinterIdSettingsPage : DeviceCommandTable
{
	public PrinterIdSettingsPage()
		:base(DeviceCommands.FiscalOpen)
	{
		AddSetting(new TextSettingItem(typeof(int), Translator.GetString("Password")));
		
		// Registered after the integer password setting, so this item takes the second argument
		// slot.
		AddValueItem(new TextParameter(typeof(string), Translator.GetString("Text")));
	}
}
