/// <summary>
/// Settings panel for command value 10 with two integer text settings, each with its own translated
/// label.
/// </summary>
internal sealed class IntParameterCommand : DeviceCommandTable
{
	public IntParameterCommand() : base((Warehouse.Data.DeviceCommands)10)
	{
		AddSetting(new TextSettingItem(typeof(int), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678790716), null)));
		AddSetting(new TextSettingItem(typeof(int), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678790674), null)));
	}
}
