/*
 * Command table with two integer settings entered as text. IntOptionCommand85 builds the same two
 * settings with the same label keys.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class IntOptionCommand84 : DeviceCommandTable
{
	public IntOptionCommand84 () : base (DeviceCommands.IntOption84)
	{
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678791363))));
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678791380))));
	}
}
