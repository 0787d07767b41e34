/*
 * Command table with two integer value items, each entered through a text parameter with a
 * translated label.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class IntOptionCommand21 : DeviceCommandTable
{
	public IntOptionCommand21 () : base (DeviceCommands.IntOption21)
	{
		AddValueItem (new TextParameter (typeof (int), Translator.GetString (LocalizedStrings.Get (1678790716))));
		AddValueItem (new TextParameter (typeof (int), Translator.GetString (LocalizedStrings.Get (1678790674))));
	}
}
