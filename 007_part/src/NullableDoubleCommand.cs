/// <summary>
/// Settings panel for command value 4 with six text settings, all typed as nullable double and each
/// labelled with its own translated string. It is the only panel here that passes double? rather
/// than a plain numeric type, so each setting's declared type carries nullability.
/// </summary>
internal sealed class NullableDoubleCommand : DeviceCommandTable
{
	public NullableDoubleCommand() : base((Warehouse.Data.DeviceCommands)4)
	{
		AddSetting(new TextSettingItem(typeof(double?), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794572), null)));
		AddSetting(new TextSettingItem(typeof(double?), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794584), null)));
		AddSetting(new TextSettingItem(typeof(double?), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794532), null)));
		AddSetting(new TextSettingItem(typeof(double?), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794544), null)));
		AddSetting(new TextSettingItem(typeof(double?), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794556), null)));
		AddSetting(new TextSettingItem(typeof(double?), Warehouse.Business.Translator.GetString(LocalizedStrings.Get(1678794504), null)));
	}
}
