/*
 * Command table with one string value item, entered through a text parameter with a translated
 * label.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class StringOptionCommand2 : DeviceCommandTable
{
	public StringOptionCommand2 () : base (DeviceCommands.StringOption2)
	{
		AddValueItem (new TextParameter (typeof (string), Translator.GetString (LocalizedStrings.Get (1678790884))));
	}
}
