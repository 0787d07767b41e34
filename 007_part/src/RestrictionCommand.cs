/*
 * Command table with one setting, picked through a file chooser parameter with a translated label.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class RestrictionCommand : DeviceCommandTable
{
	public RestrictionCommand () : base (DeviceCommands.Restriction)
	{
		AddSetting (new FileChooserParameter (Translator.GetString (LocalizedStrings.Get (1678794605))));
	}
}
