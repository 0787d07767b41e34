/*
 * Command table with one string setting, entered through a text setting item with a translated
 * label.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class TextOptionCommand2 : DeviceCommandTable
{
	public TextOptionCommand2 () : base (DeviceCommands.TextOption2)
	{
		AddSetting (new TextSettingItem (typeof (string), Translator.GetString (LocalizedStrings.Get (1678791335))));
	}
}
