/*
 * Command table with two integer settings entered as text. IntOptionCommand84 builds the same two
 * settings with the same label keys.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class IntOptionCommand85 : DeviceCommandTable
{
	public IntOptionCommand85 () : base (DeviceCommands.IntOption85)
	{
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678791363))));
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678791380))));
	}
}
