/*
 * Command table with one integer setting and one string value item. The value item uses the same
 * label key as the one in PaymentTypeOptionCommand.
 */
using Warehouse.Business;
using Warehouse.Data;

internal sealed class MixedOptionsCommand28 : DeviceCommandTable
{
	public MixedOptionsCommand28 () : base (DeviceCommands.MixedOptions)
	{
		AddSetting (new TextSettingItem (typeof (int), Translator.GetString (LocalizedStrings.Get (1678792675))));
		AddValueItem (new TextParameter (typeof (string), Translator.GetString (LocalizedStrings.Get (1678790875))));
	}
}
