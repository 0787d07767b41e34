/*
 * Command table with three string value items, each a text parameter with its own translated
 * label, added in the order shown.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class TextOptionsCommand36 : DeviceCommandTable
{
	public TextOptionsCommand36 () : base (DeviceCommands.TextOptions)
	{
		AddValueItem (new TextParameter (typeof (string), Translator.GetString (LocalizedStrings.Get (1678790720))));
		AddValueItem (new TextParameter (typeof (string), Translator.GetString (LocalizedStrings.Get (1678790740))));
		AddValueItem (new TextParameter (typeof (string), Translator.GetString (LocalizedStrings.Get (1678790696))));
	}
}
