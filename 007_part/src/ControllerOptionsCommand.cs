/*
 * Defines a device command table with four boolean settings, each picked from a combo of boolean
 * choices with a translated label. PrinterSettingsCommand uses the same four label keys, but as
 * text value items instead of settings.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class ControllerOptionsCommand : DeviceCommandTable
{
	public ControllerOptionsCommand () : base (DeviceCommands.ControllerOptions)
	{
		AddSetting (new ComboParameter (ComboParameter.BooleanChoices (), typeof (bool), Translator.GetString (LocalizedStrings.Get (1678790836))));
		AddSetting (new ComboParameter (ComboParameter.BooleanChoices (), typeof (bool), Translator.GetString (LocalizedStrings.Get (1678790800))));
		AddSetting (new ComboParameter (ComboParameter.BooleanChoices (), typeof (bool), Translator.GetString (LocalizedStrings.Get (1678792555))));
		AddSetting (new ComboParameter (ComboParameter.BooleanChoices (), typeof (bool), Translator.GetString (LocalizedStrings.Get (1678792519))));
	}
}
