/// <summary>
/// Settings panel for command value 5 with an integer text setting followed by a string text
/// setting, each with a translated label.
/// </summary>
internal sealed class IntStringCommand : DeviceCommandTable
{
	public IntStringCommand() : base((Warehouse.Data.DeviceCommands)5)
	{
		AddSetting(new TextSettingItem(typeof(int), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678790775), null)));
		AddSetting(new TextSettingItem(typeof(string), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678791335), null)));
	}
}
