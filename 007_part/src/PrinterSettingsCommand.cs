/*
 * Command table with four boolean value items entered as text parameters. It uses the same four
 * label keys that ControllerOptionsCommand uses for its boolean combo settings.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class PrinterSettingsCommand : DeviceCommandTable
{
	public PrinterSettingsCommand () : base (DeviceCommands.PrinterSettings)
	{
		AddValueItem (new TextParameter (typeof (bool), Translator.GetString (LocalizedStrings.Get (1678790836))));
		AddValueItem (new TextParameter (typeof (bool), Translator.GetString (LocalizedStrings.Get (1678790800))));
		AddValueItem (new TextParameter (typeof (bool), Translator.GetString (LocalizedStrings.Get (1678792555))));
		AddValueItem (new TextParameter (typeof (bool), Translator.GetString (LocalizedStrings.Get (1678792519))));
	}
}
