/*
 * Defines a device command table with one boolean setting, picked from a combo of boolean choices.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class BoolSettingCommand : DeviceCommandTable
{
	public BoolSettingCommand () : base (DeviceCommands.BoolSetting)
	{
		AddSetting (new ComboParameter (ComboParameter.BooleanChoices (), typeof (bool), Translator.GetString (LocalizedStrings.Get (1678792837))));
	}
}
