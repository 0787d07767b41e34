/*
 * Page for the Print command; its single argument is a string text setting.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class PrinterLabelSettingsPage : DeviceCommandTable
{
	public PrinterLabelSettingsPage()
		:base(DeviceCommands.Print)
	{
		AddSetting(new TextSettingItem(typeof(string), Translator.GetString("Text")));
	}
}
