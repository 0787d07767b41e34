/*
 * Command table with four integer settings, each a text setting item with a translated label.
 * Unlike IntOptionCommand21, it adds them as settings, not as value items.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class IntOptionsCommand49 : DeviceCommandTable
{
	public IntOptionsCommand49 () : base (DeviceCommands.IntOptions)
	{
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678792703))));
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678792662))));
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678792620))));
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678792591))));
	}
}
