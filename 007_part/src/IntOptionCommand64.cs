/*
 * Command table with one integer setting, entered through a text setting item.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class IntOptionCommand64 : DeviceCommandTable
{
	public IntOptionCommand64 () : base (DeviceCommands.IntOption64)
	{
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678792782))));
	}
}
