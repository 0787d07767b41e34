/*
 * Command table with one date-time setting, edited by a DateTimeEditor under a translated label.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class ResourceNoteCommand : DeviceCommandTable
{
	public ResourceNoteCommand () : base (DeviceCommands.ResourceNote)
	{
		AddSetting (new DateTimeEditor (Translator.GetString (LocalizedStrings.Get (1678791325))));
	}
}
