/*
 * Command table with one boolean value item, entered through a text parameter with a translated
 * label.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class ReceiptOptionCommand : DeviceCommandTable
{
	public ReceiptOptionCommand () : base (DeviceCommands.ReceiptOption)
	{
		AddValueItem (new TextParameter (typeof (bool), Translator.GetString (LocalizedStrings.Get (1678791344))));
	}
}
