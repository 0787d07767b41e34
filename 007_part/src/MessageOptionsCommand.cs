/*
 * Command table with two date-time settings, each edited with a DateTimeEditor under a translated
 * label.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class MessageOptionsCommand : DeviceCommandTable
{
	public MessageOptionsCommand () : base (DeviceCommands.MessageOptions)
	{
		AddSetting (new DateTimeEditor (Translator.GetString (LocalizedStrings.Get (1678791395))));
		AddSetting (new DateTimeEditor (Translator.GetString (LocalizedStrings.Get (1678791410))));
	}
}
