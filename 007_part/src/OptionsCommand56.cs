/*
 * Command table with two boolean combo settings followed by a double setting entered as text, each
 * with a translated label.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class OptionsCommand56 : DeviceCommandTable
{
	public OptionsCommand56 () : base (DeviceCommands.Options)
	{
		AddSetting (new ComboParameter (ComboParameter.BooleanChoices (), typeof (bool), Translator.GetString (LocalizedStrings.Get (1678794516))));
		AddSetting (new ComboParameter (ComboParameter.BooleanChoices (), typeof (bool), Translator.GetString (LocalizedStrings.Get (1678794720))));
		AddSetting (new TextSettingItem (typeof (double), Translator.GetString (LocalizedStrings.Get (1678794742))));
	}
}
