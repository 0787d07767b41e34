/*
 * Page for the PreviewEject command; its single argument is an integer Lines setting.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class QuantitySettingsPage : DeviceCommandTable
{
	public QuantitySettingsPage()
		:base(DeviceCommands.PreviewEject)
	{
		AddSetting(new TextSettingItem(typeof(int), Translator.GetString("Lines")));
	}
}
